/*
 * Downloads the news feed with WWW and polls the request in C(). On success it parses the XML into
 * at most MaxEntries title/link pairs and calls MainMenuState.BuildNewsTicker. StartLoad must run
 * before polling can do anything, and entries stay null until ParseNews runs. Success, error and
 * timeout all end with j().
 */
namespace App.Menu
{
	using System;
	using System.Collections.Generic;
	using System.Xml;
	using UnityEngine;
	using Magic.Game.Common.Profile;
	using AppCore;

	public class NewsFeed : State
	{
		public class NewsEntry
		{
			public string Title;
			public string Link;
		}
		public static int MaxEntries = 10;
		/// <summary>
		/// Seconds after StartLoad before polling gives up.
		/// </summary>
		public static float timeoutSeconds = 10f;
		private float loadStartTime;
		private WWW request;
		private List<NewsEntry> entries;
		public List<NewsEntry> Entries()
		{
			return entries;
		}
		private void SetEntries(List<NewsEntry> value)
		{
			entries = value;
		}
		public NewsFeed()
		{
			request = null;
			loadStartTime = 0f;
		}
		public override void C()
		{
			base.C();
			if(request != null)
			{
				// Once done, a response without error is parsed and passed to the menu, and an
				// error is only logged. In both cases j() follows.
				if(request.isDone)
				{
					if(request.error == null)
					{
						GameLog.Log(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): loading finished", null);
						ParseNews();
						State.GetState<MainMenuState>().BuildNewsTicker();
					}
					else
					{
						GameLog.Log(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): an error occurred (" + request.error + ")", null);
					}
					j();
				}
				else if(GameLog.g() > loadStartTime + timeoutSeconds)
				{
					GameLog.Log(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): timed out", null);
					j();
				}
			}
		}
		public void StartLoad(string url)
		{
			request = new WWW(url);
			loadStartTime = GameLog.GetTime();
			GameLog.Log(LogCat.STATE, "StateGameMenuLoadingNews.Load(" + url + ")", null);
		}
		public void ParseNews()
		{
			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities in the feed are not fetched.
			document.XmlResolver = null;
			SetEntries(new List<NewsEntry>());
			try
			{
				// The text must begin with this exact XML declaration, compared
				// case-insensitively. Otherwise the thrown XmlException is caught below, leaving
				// Entries() empty.
				if(!request.text.StartsWith("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", true, null))
				{
					throw new XmlException("no valid XML document");
				}
				document.LoadXml(request.text);
				XmlNode firstEntry = document.SelectSingleNode("//entry");
				if(firstEntry != null)
				{
					GameLog.A(LogCat.STATE, firstEntry.InnerXml);
				}
				string newsLink = string.Empty;
				XmlNodeList links = document.GetElementsByTagName("link");
				// The top-level link href is only logged.
				if(links.Count > 0 && links[0].Attributes.GetNamedItem("href") != null)
				{
					newsLink = links[0].Attributes.GetNamedItem("href").InnerText;
				}
				GameLog.A(LogCat.STATE, "News link: " + newsLink);
				XmlNodeList entryNodes = document.GetElementsByTagName("entry");
				// For example, a feed with 25 entries yields the first 10.
				for(int i = 0; i < Math.Min(MaxEntries, entryNodes.Count); i = i + 1)
				{
					NewsEntry entry = new NewsEntry();
					entry.Title = string.Empty;
					entry.Link = string.Empty;
					// Fields are read by position: child 3 is the title and child 4 is the link
					// element. An entry with fewer than five children keeps an empty title and
					// link.
					if(entryNodes[i].ChildNodes.Count >= 5)
					{
						entry.Title = entryNodes[i].ChildNodes[3].InnerText;
						if(entryNodes[i].ChildNodes[4].Attributes.GetNamedItem("href") != null)
						{
							entry.Link = entryNodes[i].ChildNodes[4].Attributes.GetNamedItem("href").InnerText;
						}
					}
					Entries().Add(entry);
				}
			}
			catch(XmlException ex)
			{
				GameLog.Log(LogCat.STATE, "StateGameMenuLoadNews: XML Exception (" + ex.Message + ")", ex, null);
			}
		}
	}
}
