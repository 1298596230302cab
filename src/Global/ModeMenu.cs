/*
 * Menu state that routes entry into play mode and keeps per-player data. EnterMenu either uploads
 * unsaved profile settings through a NetworkTransferState child or starts loading directly.
 * OnChildClosed finishes both paths: it continues to play after the upload, or runs the stored
 * mNextState when loading is cancelled. GotoModePlayAction must be assigned before EnterMenu runs,
 * since both paths invoke it. Competition ranks and tournament data are scoped to the current
 * profile's nickname.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity;
using Magic.Game.Common.Profile;
using b;
using App.Services;
using App.Menus;
using AppCore;
using Client;

public class ModeMenu : State
{
    private Action mNextState;

    protected ControlNode ActiveChild;

	public Action GotoModePlayAction;

    [SupportedPlatforms(new MagicPlatform[]{})]
    public Magic.Gui.Unity.Controls.Label LabelProfileName;

    [SupportedPlatforms(new MagicPlatform[] {})]
    public Button ButtonHelp;

    private Dictionary<string, Dictionary<int, CompetitionRank>> mCompRankings = new Dictionary<string, Dictionary<int, CompetitionRank>>();

    public Dictionary<int, CompetitionRank> CompetitionRanks
    {
        get
        {
            Dictionary<int, CompetitionRank> rankings;
            // Returns null when the current nickname has no stored ranks.
            mCompRankings.TryGetValue(State.GetState<ProfileManager>().GetConfig().Player.Nickname, out rankings);
            return rankings;
        }
        set {
            var profile = State.GetState<ProfileManager>().GetConfig();
            // Ranks for the default profile are refused with a warning and not stored.
            if (profile.IsDefaultProfile)
            {
                GameLog.LogWarning("Trying to add competition ranks for the default profile");
            }
            else
            {
                mCompRankings[profile.Player.Nickname] = value;
            }
        }
    }

    private StartTournamentModeRequest.TournamentData _tournamentInfo;
    /// <summary>
    /// The setter stamps the data's Note with the current nickname. Once a different profile is
    /// active, the getter returns null, so one player's tournament data is not shown to another.
    /// </summary>
    public StartTournamentModeRequest.TournamentData TournamentInfo
    {
        get {
            return (_tournamentInfo == null || _tournamentInfo.Note!=State.GetState<ProfileManager>().GetConfig().Player.Nickname ) ? null : _tournamentInfo;
        }
        set {
            if ((_tournamentInfo = value) != null) {
                _tournamentInfo.Note = State.GetState<ProfileManager>().GetConfig().Player.Nickname;
            }
        }
    }


    public override void OnChildClosed ( ControlNode child )
    {
        var loading = child as LoadingState;
        // mNextState runs only when loading was cancelled, and is cleared so it runs at most once.
        if ( loading != null && loading.IsCancelRequested() && mNextState != null )
        {
            mNextState ();
            mNextState = null;
        }
        var transfer = child as NetworkTransferState;
        if  ( transfer!=null && transfer.GetCommand<ProfileDataCommand>()!=null )
        {
            // OnlineSaved becomes true only if the transfer is no longer connecting when it
            // closes; play starts either way.
            State.GetState<ProfileManager>().GetConfig().Settings.OnlineSaved = !transfer.IsConnecting ();
            AddChild<LoadingState>();
            GotoModePlayAction();
        }
        base.OnChildClosed(child);
    }


    public override void OnEnable2 ()
    {
        base.OnEnable2 ();
        if (GameLog.GetPlatform()!=MagicPlatform.MOBILE)
        {
            State.GetState<RegisterDetailsState> ();
        }
        else
        {
            State.GetState<RegisterQuickState>();
        }
        // Level of detail stays off until OnLateEnable clears its camera and turns it back on.
        LevelOfDetail.Enabled = false;
    }

    protected override void OnLateEnable ()
    {
        base.OnLateEnable ();
        LevelOfDetail.CameraTransform = null;
        LevelOfDetail.Enabled = true;
        SetLayout (Magic.Gui.Unity.Reader.GuiReader.Read ( this, "ModeMenu"));

        if (ButtonHelp != null)
        {
            ButtonHelp.Clicked = OnHelpClicked;
        }
    }





    public virtual void EnterMenu ()
    {
        XmlProfile p;
        // The upload happens only for a non-default profile whose settings report OnlineSaved
        // equal to false; play continues when the transfer child closes.
        if (!(p = State.GetState<ProfileManager>().GetConfig()).IsDefaultProfile && p.Settings.OnlineSaved == false)
        {
            NetworkTransferState transfer = State.GetState<NetworkTransferState>();
            transfer.AddCommand(new ProfileDataCommand(Property.APPEARANCE,p.Settings.ToString()));
            transfer.HandlesConnectionEvents = true;
            AddChild(transfer);
        }
        else
        {
            // Input to the first child State is blocked during loading. mNextState, run on cancel,
            // re-enters this state and adds a non-nested LoadingState with ResourcesReady set.
            ActiveChild = Children.OfType<State>().FirstOrDefault();
            BlockInput(ActiveChild);
            mNextState = delegate {
                ChangeState(this);
                LoadingState loading = State.GetState<LoadingState>();
                loading.ResourcesReady = true;
                AddChild (loading);
                loading.IsNested = false;
            };
            AddChild<LoadingState>();

            // Unused assets are unloaded and a garbage collection is forced before switching to
            // play.
            TextureLoader.UnloadUnusedAssets();
            GC.Collect();
            GotoModePlayAction();
        }
    }

    public virtual void SetHelpEnabled (bool k)
    {
        // Does nothing when no help button was bound.
        if (ButtonHelp != null)
            ButtonHelp.aAZ = k;
    }
    
    public virtual void SetControlEnabled (bool k)
    {
        GetLayout().aAZ = k;
    }
    
    public void StartLogin (XmlProfile k)
    {
		// The nickname and password are handed to the LoginState before a LoginState child is
		// added.
		State.GetState<LoginState>().SetPendingCredentials(k.Player.Nickname, k.Player.Password);
        AddChild<LoginState>();
    }

    private void AddStateToChild<TType>() where TType : State
    {
        // The state is added under the first child State; when there is none, nothing happens.
        var firstParentState = Children.OfType<State>().FirstOrDefault();
        if (firstParentState != null)
        {
            firstParentState.AddChild<TType>();
        }
    }

    private void OnHelpClicked (Button k)
    {
        AddStateToChild<QuickHelpState>();
    }
}
