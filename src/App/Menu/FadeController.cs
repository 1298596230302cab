/*
 * Fades GUI elements out over time during a race and restores them on demand. StartFade puts an
 * element into ActiveFades with one second left. Each Update measures elapsed time, lowers the
 * remaining time, scales the element's alpha from its BaseAlpha entry, and deactivates the element
 * when its time runs out. FinishFade and Reset put elements back at their base alpha. Every faded
 * element needs a BaseAlpha entry, because Update and FinishFade index it directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using App.Skiing;
using AppCore;
using Client;

namespace App.Menu
{
	public class FadeController
	{
		public FadeController()
		{
			// -1 marks that no time sample has been taken yet; the first Update call replaces it.
			this.lastTime = (this.DeltaTime = -1f);
			this.ActiveFades = new Dictionary<GUIElement, float>();
			this.RaceSession = State.GetState<App.Skiing.RaceState>();
			this.Hud = this.RaceSession.Physics;
			this.BaseAlpha = new Dictionary<GUIElement, float>();
		}

		protected void ClampToScreen(GUITexture texture, ref Vector2 posRatio)
		{
			Rect pixelInset = texture.pixelInset;
			// Computes half the inset size as a fraction of the screen. Example: a 100-pixel-wide
			// texture on a 1000-pixel screen gives 0.05, so an x ratio of 0.02 is pushed up to
			// 0.05 and 0.99 is pulled down to 0.95.
			float num = pixelInset.width * 0.5f / (float)Screen.width;
			float num2 = texture.pixelInset.height * 0.5f / (float)Screen.height;
			if (posRatio.x - num < 0f)
			{
				posRatio.x = num;
			}
			else if (posRatio.x + num > 1f)
			{
				posRatio.x = 1f - num;
			}
			if (posRatio.y - num2 < 0f)
			{
				posRatio.y = num2;
			}
			else if (posRatio.y + num2 > 1f)
			{
				posRatio.y = 1f - num2;
			}
		}

		protected void ScaleTexture(GUITexture texture, float scaleX, float scaleY)
		{
			if (texture != null)
			{
				// The texture's own size is multiplied by a factor capped at 1, so it is never
				// enlarged, and the inset is centred on the element's position. Example: a
				// 256-pixel texture with scaleX 0.5 gets inset (-64, -64, 128, 128).
				float num = texture.texture.width * Mathf.Min(scaleX, 1f);
				float num2 = texture.texture.height * Mathf.Min(scaleX, 1f);
				texture.pixelInset = new Rect(-num * 0.5f, -num2 * 0.5f, num, num2);
			}
		}

		public virtual void UpdateFrame()
		{
		}

		public void Reset()
		{
			this.lastTime = (this.DeltaTime = -1f);
			foreach (KeyValuePair<GUIElement, float> keyValuePair in this.BaseAlpha)
			{
				keyValuePair.Key.gameObject.active = true;
				this.SetAlpha(keyValuePair.Key, keyValuePair.Value);
			}
			this.ActiveFades.Clear();
		}

		public virtual void Layout(float scaleX, float scaleY)
		{
		}

		protected void SetAlpha(GUIElement element, float alpha)
		{
			if (element is GUITexture)
			{
				GUITexture guitexture = element as GUITexture;
				Color color = guitexture.color;
				color.a = alpha;
				guitexture.color = color;
				return;
			}
			if (element is GUIText)
			{
				GUIText guitext = element as GUIText;
				Color color2 = guitext.material.color;
				color2.a = alpha;
				guitext.material.color = color2;
			}
		}

		protected void StartFade(GUIElement element)
		{
			float num;
			if (this.ActiveFades.TryGetValue(element, out num))
			{
				// Starting a fade on an element that is already fading resets its remaining time
				// to the full second.
				this.ActiveFades[element] = FadeOutSpeed;
				return;
			}
			this.ActiveFades.Add(element, FadeOutSpeed);
		}

		protected void FinishFade(GUIElement element)
		{
			float alpha = this.BaseAlpha[element];
			this.SetAlpha(element, alpha);
			element.gameObject.active = true;
			this.ActiveFades.Remove(element);
		}

		public virtual bool Update()
		{
			if (this.lastTime < 0f)
			{
				this.lastTime = GameLog.GetTime();
			}
			// The first call yields a delta of 0. Time keeps being sampled while paused, so the
			// paused interval is not charged to the fades after resuming.
			this.DeltaTime = GameLog.GetTime() - this.lastTime;
			this.lastTime = GameLog.GetTime();
			if (this.RaceSession.IsPaused())
			{
				return false;
			}
			int i = 0;
			while (i < this.ActiveFades.Count)
			{
				// Entries are fetched by position rather than enumerated, because entries are
				// removed inside this loop.
				KeyValuePair<GUIElement, float> keyValuePair = this.ActiveFades.ElementAt(i);
				float num = this.ActiveFades[keyValuePair.Key] - this.DeltaTime;
				if (num <= 0f)
				{
					keyValuePair.Key.gameObject.active = false;
					// Stepping back before the removal cancels the i++ below, so the next entry,
					// which now sits at this position, is still visited.
					i--;
					this.ActiveFades.Remove(keyValuePair.Key);
				}
				else
				{
					float value = this.BaseAlpha[keyValuePair.Key];
					// Alpha falls linearly with remaining time. Example: base alpha 0.8 with 0.6 s
					// left gives 0.8 * 0.6 / 1 = 0.48.
					float alphaFactor = num / FadeOutSpeed;
					this.SetAlpha(keyValuePair.Key, value * alphaFactor);
					this.ActiveFades[keyValuePair.Key] = num;
				}
				i++;
			}
			return true;
		}

		protected const float FadeInSpeed = 3f;

		protected const float FadeOutSpeed = 1f;

		private float lastTime;

		protected float DeltaTime;

		protected Dictionary<GUIElement, float> ActiveFades;

		protected RaceHud Hud;

		protected Dictionary<GUIElement, float> BaseAlpha;

		protected App.Skiing.RaceState RaceSession;
	}
}
