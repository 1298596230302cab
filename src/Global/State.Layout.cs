using System;
using System.Linq;
using System.Reflection;
using AppCore;
using Magic.Gui.Unity.Controls;
using UnityEngine;

// The GUI half of a state: its layout, the public control fields filled by id when the layout is set, and the
// layout's part in the frame: keys, the layout callbacks (the frame after it is set and after each screen change),
// and drawing, where a blocked state's controls are disabled.
public partial class State
{
	private UiLayout layout;
	private Vector2 layoutScreen;

	public void SetLayout(UiLayout newLayout)
	{
		layout = newLayout;
		// Zero means the layout has not been laid out for any screen size yet; LayoutUpdate relies
		// on this.
		layoutScreen = Vector2.zero;
		if (layout == null) {
			return;
		}
		MagicPlatform platform = GameLog.GetPlatform();
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			if (!typeof(Control).IsAssignableFrom(field.FieldType)) {
				continue;
			}
			Control control = layout.GetControlById<Control>(field.Name);
			// A control of another type counts as missing, so the field is set to null.
			if (control != null && !field.FieldType.IsInstanceOfType(control)) {
				control = null;
			}
			field.SetValue(this, control);
			SupportedPlatformsAttribute platforms = (SupportedPlatformsAttribute)Attribute.GetCustomAttribute(field, typeof(SupportedPlatformsAttribute));
			// A missing control is warned about only when the field is not limited to other
			// platforms.
			if (control == null && (platforms == null || platforms.Platforms.Contains(platform))) {
				GameLog.LogWarning(LogCat.GUI, GetType().Name + ": the layout has no " + field.FieldType.Name + " '" + field.Name + "'", null);
			}
		}
		layout.Layout();
	}

	public void InitGui(UiLayout newLayout) { SetLayout(newLayout); }
	public void SetXml(UiLayout newLayout) { SetLayout(newLayout); }

	public UiLayout GetLayout() { return layout; }
	public UiLayout GetRootControl() { return layout; }
	public UiLayout GetContainer() { return layout; }

	partial void LayoutInput(object evt, ref bool handled)
	{
		if (layout != null) {
			layout.DispatchInput(evt, ref handled);
		}
	}

	partial void LayoutUpdate()
	{
		Vector2 screen = new Vector2(Screen.width, Screen.height);
		if (layout == null || layoutScreen == screen) {
			return;
		}
		// The first frame after SetLayout skips a second Layout, since SetLayout already ran it;
		// later screen size changes lay it out again.
		if (layoutScreen != Vector2.zero) {
			layout.Layout();
		}
		layoutScreen = screen;
		layout.RunUpdates();
	}

	partial void LayoutDraw()
	{
		if (layout != null) {
			bool on = GUI.enabled;
			// Combined with the outer value and restored afterward, so the blocking never reaches
			// other drawing.
			GUI.enabled = on && !IsBlocked();
			layout.DrawAll();
			GUI.enabled = on;
		}
	}

	partial void LayoutRelease()
	{
		// Notified before the layout is dropped.
		if (layout != null && layout.OnDeactivated != null) {
			layout.OnDeactivated();
		}
		layout = null;
	}
}
