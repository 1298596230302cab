/*
 * Pages through localized help text. On the first enable it counts consecutive '<topic key>.PageN'
 * entries from N=0 until one is missing or empty. It then shows page 0, and the two buttons step
 * forward or back within the counted range.
 */
using System;
using App.Menus;
using Audio;
using Magic.Gui.Unity.Controls;

namespace App.Menu
{
	public class HelpPages : HelpState
	{
		public Button ButtonNextPage;

		public Button ButtonPrevPage;

		public Label LabelTopic;

		public Text TextHelp;

		private int currentPage;

		private int pageCount;

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.ButtonNextPage.Clicked = new Action<Button>(this.OnPageButtonClicked);
			this.ButtonPrevPage.Clicked = new Action<Button>(this.OnPageButtonClicked);
			// The count is kept across enables, so the probing runs only while it is still zero.
			// When no pages are found, no page is shown.
			if (this.pageCount == 0)
			{
				bool flag = false;
				int num = 0;
				while (!flag)
				{
					string pageText = Localizer.GetOrDefault(string.Concat(new object[]
					        {
										this.LabelTopic.GetTextKey(),
										".Page",
										num++
								}), string.Empty);
					if (string.IsNullOrEmpty(pageText))
					{
						break;
					}
					this.pageCount++;
				}
			}
			if (this.pageCount > 0)
			{
				this.currentPage = 0;
				this.ShowPage();
			}
		}

		private void OnPageButtonClicked(Button button)
		{
			// Clamping to pageCount-1 and then to 0 keeps currentPage valid: with 3 pages,
			// pressing next on page 2 gives 3, which is clamped back to 2.
			this.currentPage += ((button != this.ButtonNextPage) ? -1 : 1);
			this.currentPage = ((this.currentPage >= this.pageCount) ? (this.pageCount - 1) : this.currentPage);
			this.currentPage = ((this.currentPage >= 0) ? this.currentPage : 0);
			this.ShowPage();
		}

		private void ShowPage()
		{
			this.LabelTopic.A(Localizer.B(this.LabelTopic.GetTextKey() + ".Page" + this.currentPage));
			this.TextHelp.A(Localizer.B(this.TextHelp.GetTextKey() + ".Page" + this.currentPage));
			this.ButtonPrevPage.SetEnabled(this.currentPage - 1 >= 0);
			this.ButtonNextPage.SetEnabled(this.currentPage + 1 < this.pageCount);
		}
	}
}
