/*
 * Swaps textures and materials by edition, using replacement groups read from the app config.
 * ReplacementRenderer components register themselves into Replacers through
 * RegisterAwakeScriptList. When Edition changes, Update re-applies the groups to every registered
 * renderer. GetReplacedText resolves a single texture id against the same groups.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.Menus
{
	public class AssetReplacementManager : State
	{
		public string Edition;
		public XmlAppSectionReplacements Replacements;
		
		public List<ReplacementRenderer> Replacers;
		
		/// <summary>
		/// The last edition pushed to the renderers. Update compares Edition against it, so a
		/// reapply pass runs only on a change, and not at all while both are still null.
		/// </summary>
		private string appliedEdition;
		
		public AssetReplacementManager() 
		{
		}
		
		#region Callbacks
		#region State
		public override void OnEnable2()
		{
			base.OnEnable2();
			this.Replacements = ConfigApp.Get<XmlAppSectionReplacements>();
			this.Replacers = new List<ReplacementRenderer>();
			this.RegisterAwakeScriptList<ReplacementRenderer>(this.Replacers);
		}
		#endregion
		#endregion
		
		/// <summary>
		/// Every group whose Edition matches overwrites the result, so the last matching group
		/// wins. For example, with two "A" groups where only the first maps "x" to "y", the result
		/// for "x" is "x".
		/// </summary>
		public string GetReplacedText(string id)
		{
			if (this.Replacements.Groups == null)
			{
				return id;
			}
			string text = id;
			foreach (XmlAppReplacementGroup xmlAppReplacementGroup in this.Replacements.Groups)
			{
				if (xmlAppReplacementGroup.Edition == this.Edition)
				{
					text = this.ReplaceTexture(xmlAppReplacementGroup, id);
				}
			}
			return text;
		}

		public void Update()
		{
			if (this.Edition != this.appliedEdition)
			{
				this.appliedEdition = this.Edition;
				using (List<ReplacementRenderer>.Enumerator enumerator = this.Replacers.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						ReplacementRenderer replacer = enumerator.Current;
						// Each renderer first applies the group keyed by the empty edition, as
						// Awake does, and then the group for the new edition.
						replacer.ApplyEdition(string.Empty);
						replacer.ApplyEdition(this.Edition);
					}
				}
			}
		}

		private string ReplaceTexture(XmlAppReplacementGroup group, string id)
		{
			if (group.Textures == null)
			{
				return id;
			}
			foreach (XmlAppReplacementTexture xmlAppReplacementTexture in group.Textures)
			{
				if (xmlAppReplacementTexture.Id == id)
				{
					return xmlAppReplacementTexture.NewId;
				}
			}
			return id;
		}
	}
}
