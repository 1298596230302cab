/*
 * Checks whether a track's qualifier has become active. On enable it reuses the stored calendar
 * when the qualifier start is still ahead and the time since the last fetch does not exceed the
 * time left. Otherwise it queues a competition-calendar request on the network transfer state and
 * opens that state as a child. When the child closes, a reply with an edition name updates the
 * stored activation data and records the clock offset, and a message child then shows the result.
 * Result starts as RESULT_CANCEL and is replaced by the outcome.
 */
using System;
using App.Menus;
using App.Services;
using AppCore;
using Audio;
using Client;

namespace App.Menu
{
	public class TrackActivation : State
	{
		public ActivationResult Result;

		public DateTime CalendarFetchDate;

		public double CalendarFetchSeconds;

		public string TrackKey;

		/// <summary>
		/// Local clock minus the request's StartDate, in milliseconds (ticks divided by 10,000).
		/// ShowResult adds it to the qualifier start before computing the remaining time.
		/// </summary>
		public long ClockOffsetMilliseconds;

		public TrackActivation()
		{
		}

		public override void OnChildClosed(ControlNode child)
		{
			base.OnChildClosed(child);
			if (child is MessageState)
			{
				this.j();
				return;
			}
			if (child is NetworkTransferState)
			{
				// A transfer that is still connecting when it closes counts as a failed update.
				if (((NetworkTransferState)child).IsConnecting())
				{
					this.Result = ActivationResult.RESULT_UPDATE_FAILED;
					this.j();
					return;
				}
				GetCompetitionCalendarRequest request = ((NetworkTransferState)child).GetCommand<GetCompetitionCalendarRequest>();
				if (request != null)
				{
					// A null EditionName still shows a result from the existing stored data, and
					// the offset is left unchanged.
					if (request.EditionName != null)
					{
						this.ClockOffsetMilliseconds = (DateTime.Now.Ticks - request.StartDate.Ticks) / 10000L;
						if (State.GetState<UserConfigState>().b().TrackActivation.UpdateXml(request.EditionName))
						{
							this.CalendarFetchDate = request.StartDate;
							this.CalendarFetchSeconds = request.ClientTime;
						}
					}
					this.ShowResult();
					return;
				}
			}
		}

		public override void OnDisable2()
		{
			MenuBarState.SetMenuBarVisible((State)this.c(), true);
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.Modal = true;
			MenuBarState.SetMenuBarVisible((State)this.c(), false);
			this.Result = ActivationResult.RESULT_CANCEL;
			// Example: a start 600 s after the fetch date and a secondsSinceFetch of 120 give 120
			// <= 600, so the result is shown from the stored data and no request is sent.
			if (this.CalendarFetchSeconds > 0.0)
			{
				XmlTrackActivatorEntry xmlTrackActivatorEntry = this.FindQualifierEntry();
				if (xmlTrackActivatorEntry != null)
				{
					int secondsUntilStart = (int)xmlTrackActivatorEntry.LocalStartDate.Subtract(this.CalendarFetchDate).TotalSeconds;
					GameLog.A(LogCat.TRACK_ACTIVATION, string.Empty + secondsUntilStart + " seconds until the track gets activated");
					if (secondsUntilStart > 0)
					{
						GameLog.A(LogCat.TRACK_ACTIVATION, "track is still not active");
						double secondsSinceFetch = GameLog.g() - this.CalendarFetchSeconds;
						GameLog.A(LogCat.TRACK_ACTIVATION, "it has been " + secondsSinceFetch + " seconds since the last getCompetitionCalendar");
						if (secondsSinceFetch <= (double)secondsUntilStart)
						{
							GameLog.A(LogCat.TRACK_ACTIVATION, "show result directly");
							this.ShowResult();
							return;
						}
					}
				}
			}
			string id = State.GetState<EditionState>().Edition.Id;
			State.GetState<NetworkTransferState>().AddCommand(new GetCompetitionCalendarRequest(null, id));
			string text = Localizer.B("StateGameMenuActivateTracks.Text.ActivatingTrack");
			text = text.Replace("%track%", Localizer.B(this.TrackKey));
			State.GetState<NetworkTransferState>().CustomMessage = (text);
			this.AddChild<NetworkTransferState>();
		}

		private string FormatDate(DateTime date)
		{
			string language = State.GetState<UserConfigState>().b().Language;
			string culture = State.GetState<EditionState>().Edition.Culture;
			System.Globalization.CultureInfo formatProvider = LocalizationInfo.A(culture, language);
			return date.ToString("g", formatProvider);
		}

		/// <summary>
		/// Returns the first qualifier entry whose TrackId matches this track's id in the decoded
		/// activation data, or null if there is none.
		/// </summary>
		private XmlTrackActivatorEntry FindQualifierEntry()
		{
			XmlTrackActivatorEntry[] tracks = State.GetState<UserConfigState>().b().TrackActivation.GetDecoded().Tracks;
			int trackId = State.GetState<EditionState>().GetTrackId(this.TrackKey);
			for (int i = 0; i < tracks.Length; i++)
			{
				XmlTrackActivatorEntry xmlTrackActivatorEntry = tracks[i];
				if (xmlTrackActivatorEntry.TrackId == trackId && xmlTrackActivatorEntry.IsQualifier)
				{
					return xmlTrackActivatorEntry;
				}
			}
			return null;
		}

		private void ShowResult()
		{
			bool isEnabled = false;
			DateTime dateTime = DateTime.Now;
			bool hasCompetition = false;
			XmlTrackActivatorEntry xmlTrackActivatorEntry = this.FindQualifierEntry();
			if (xmlTrackActivatorEntry != null)
			{
				hasCompetition = true;
				isEnabled = xmlTrackActivatorEntry.IsEnabled;
				dateTime = xmlTrackActivatorEntry.LocalStartDate;
			}
			string text = "StateGameMenuActivateTracks.Text";
			// No qualifier selects ResultNoCompetition; otherwise the entry's IsEnabled flag
			// selects ResultEnabled or ResultDisabled.
			string resultText = Localizer.B(text + (hasCompetition ? ((!isEnabled) ? ".ResultDisabled" : ".ResultEnabled") : ".ResultNoCompetition"));
			string trackText = Localizer.B(this.TrackKey);
			resultText = resultText.Replace("%track%", trackText);
			if (hasCompetition && !isEnabled)
			{
				// The remaining time is the adjusted start minus now. A start 2.5 hours ahead uses
				// the Span text with '02:30:00'; a start 6 hours or more away, or already past,
				// uses the formatted date instead.
				DateTime adjustedStart = dateTime.AddMilliseconds((double)this.ClockOffsetMilliseconds);
				long elapsed = (DateTime.Now.Ticks - adjustedStart.Ticks) / 10000L;
				TimeSpan timeSpan = TimeSpan.FromMilliseconds((double)(elapsed * -1L));
				GameLog.A(LogCat.TRACK_ACTIVATION, "diff to competition: " + timeSpan.TotalSeconds);
				string detailText;
				if (timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 6.0)
				{
					detailText = Localizer.B("StateGameMenuActivateTracks.Text.Span");
					string spanText = timeSpan.Hours.ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
					detailText = detailText.Replace("%timespan%", spanText);
				}
				else
				{
					detailText = Localizer.B("StateGameMenuActivateTracks.Text.Date");
					detailText = detailText.Replace("%date%", this.FormatDate(adjustedStart));
				}
				resultText = resultText + " " + detailText;
			}
			this.AddChild<MessageState>().Text.A(resultText);
			// Without a qualifier isEnabled stays false, so the result is RESULT_TRACK_INACTIVE.
			this.Result = ((!isEnabled) ? ActivationResult.RESULT_TRACK_INACTIVE : ActivationResult.RESULT_TRACK_ACTIVE);
		}

		public enum ActivationResult
		{
			RESULT_TRACK_ACTIVE,
			RESULT_TRACK_INACTIVE,
			RESULT_UPDATE_FAILED,
			RESULT_CANCEL
		}
	}
}
