/*
 * Drives the on-screen control overlay. TouchControls looks up named scene objects and their
 * GUITextures, records each texture's starting alpha in BaseAlpha, scales them in Layout, and
 * shows or fades the brake and throttle indicators whenever the owner's zones change pressed
 * state. The steering, pad and pedal subclasses place their elements, switch them on during the
 * first successful Update, fade every element that is not pressed once three seconds have passed,
 * and then track their own zones. ReplaySpeedControls does the same for a SpeedButtons input.
 * WallSegment tests whether a skier's movement crosses a wall line. RaceRules decides which race
 * types disqualify on a crash or a missed flag.
 */
using UnityEngine;
using Magic.Game.Common.User;
using App.Ipc;
using App.Skiing;

namespace App.Menu
{
    /// <summary>
    /// 输入处理类
    /// </summary>
    public class TouchControls : FadeController
	{
		/// <summary>
		/// Holds the brake zone's last seen pressed state, so Update acts only on the frame where
		/// that state changes.
		/// </summary>
		protected bool BrakeHeld;
		/// <summary>
		/// Taken from owner.IsSingleAxis(). When it is true, the throttle zone is never tracked.
		/// </summary>
		protected bool IsAutomatic;
		protected GameObject BrakeInput;
		protected GameObject LeftInput;
		protected GameObject PadInput;
		protected GameObject RightInput;
		protected GameObject InputRoot;
		protected GameObject ThrottleInput;
		protected ControlBase Owner;
		protected GUITexture BrakeTexture;
		protected GUITexture LeftTexture;
		protected GUITexture PadBackground;
		protected GUITexture PadThumb;
		protected GUITexture RightTexture;
		protected GUITexture ThrottleTexture;
		protected bool ThrottleHeld;
		protected Transform BrakeTransform;
		protected Transform ThrottleTransform;
		
		public TouchControls(ControlBase owner)
		{
			this.Owner = owner;
			this.IsAutomatic = owner.IsSingleAxis();
			
			InputRoot = GameObject.Find("Input");
			// The input tree is switched on before the lookups, because Unity's GameObject.Find
			// returns only active objects. If any name is missing, Find returns null and the
			// GetComponent calls below throw.
			InputRoot.SetActiveRecursively(true);
			PadInput=GameObject.Find("InputPad");
			BrakeInput=GameObject.Find("InputBrake");
			ThrottleInput=GameObject.Find("InputThrottle");
			LeftInput=GameObject.Find("InputLeft");
			RightInput=GameObject.Find("InputRight");
			
			LeftTexture = GameObject.Find("Left").GetComponent<GUITexture>();
			RightTexture = GameObject.Find("Right").GetComponent<GUITexture>();
			BrakeTexture= GameObject.Find("Brake").GetComponent<GUITexture>();
			ThrottleTexture= GameObject.Find("Throttle").GetComponent<GUITexture>();
			PadBackground = GameObject.Find("InputPadBackground").GetComponent<GUITexture>();
			PadThumb = GameObject.Find("InputPadThumb").GetComponent<GUITexture>();
			
			// Each texture's alpha is recorded before any fade can change it, keyed by the texture
			// itself.
			BaseAlpha.Add(LeftTexture,LeftTexture.color.a);
			BaseAlpha.Add(RightTexture,RightTexture.color.a);
			BaseAlpha.Add(BrakeTexture,BrakeTexture.color.a);
			BaseAlpha.Add(ThrottleTexture,ThrottleTexture.color.a);
			BaseAlpha.Add(PadBackground,PadBackground.color.a);
			BaseAlpha.Add(PadThumb,PadThumb.color.a);
			
			BrakeTransform= BrakeInput.transform;
			ThrottleTransform=ThrottleInput.transform;
		}
		
		public override void UpdateFrame ()
		{
			// Hides the whole input tree and then switches only the root back on. The child groups
			// stay hidden until a press or a subclass's Update enables them again.
			InputRoot.SetActiveRecursively(false);
			InputRoot.active=true;
		}
		
		public override void Layout (float scaleX, float scaleY)
		{
			base.Layout (scaleX, scaleY);
			ScaleTexture(LeftTexture,scaleX,scaleY);
			ScaleTexture(RightTexture,scaleX,scaleY);
			ScaleTexture(BrakeTexture,scaleX,scaleY);
			ScaleTexture(ThrottleTexture,scaleX,scaleY);
			ScaleTexture(PadBackground,scaleX,scaleY);
			ScaleTexture(PadThumb,scaleX,scaleY);
		}
		
		/// <summary>
		/// Returns false whenever base.Update does, and every subclass returns early on that
		/// result. When the brake is pressed, its fade is completed, its group is enabled and its
		/// indicator is moved to the zone's NormalizedPosition, clamped to the screen. When the
		/// brake is released, the indicator starts fading.
		/// </summary>
		public override bool Update ()
		{
			if(!base.Update()){
				return false;
			}
			if(Owner.GetBrakeZone().IsPressed()!=BrakeHeld){
				BrakeHeld=Owner.GetBrakeZone().IsPressed();
				if(BrakeHeld){
					FinishFade(BrakeTexture);
					BrakeInput.SetActiveRecursively(true);
					
					Vector2 pos=Owner.GetBrakeZone().NormalizedPosition;
					ClampToScreen(BrakeTexture,ref pos);
					
					BrakeTransform.position=pos;
				} else {
					StartFade(BrakeTexture);
				}
			}
			
			// The throttle is skipped entirely in single-axis mode, so ThrottleHeld stays false
			// there.
			if(!IsAutomatic && Owner.GetThrottleZone().IsPressed()!=ThrottleHeld){
				ThrottleHeld=Owner.GetThrottleZone().IsPressed();
				if(ThrottleHeld){
					FinishFade(ThrottleTexture);
					ThrottleInput.SetActiveRecursively(true);
					
					Vector2 pos=Owner.GetThrottleZone().NormalizedPosition;
					ClampToScreen(ThrottleTexture,ref pos);
					
					ThrottleTransform.position=pos;
				} else {
					StartFade(ThrottleTexture);
				}
			}
			return true;
		}
	}
	
	public class SteeringTouchControls:TouchControls
	{
		private bool started;
		private bool inControlLeft;
		private bool inControlRight;
		private TwoZoneControl steering;
		private float time;
		private Transform transformLeft;
		private Transform transformRight;
		private bool activated;
		
		public SteeringTouchControls(ControlBase input):base(input)
		{
			// If the owner is not a TwoZoneControl, steering is null and Update throws on its
			// first use.
			steering = input as TwoZoneControl;
			transformLeft = LeftInput.transform;
			transformRight = RightInput.transform;
			// Positions are in normalized screen units: left indicator at the bottom-left, right
			// indicator at the bottom-right, brake centred between them.
			transformLeft.position = new Vector3(0.08f,0.1f,0f);
			transformRight.position = new Vector3(0.92f,0.1f,0f);
			BrakeTransform.position = new Vector3(0.5f,0.1f,0f);
		}
		
		public override bool Update ()
		{
			if (!base.Update())
				return false;
			
			// Runs once, on the first Update that gets past base.Update, to switch on the groups
			// that UpdateFrame hid.
			if(!activated){
				LeftInput.SetActiveRecursively(true);
				RightInput.SetActiveRecursively(true);
				BrakeInput.SetActiveRecursively(true);
				activated=true;
			}
			
			time += DeltaTime;
			// DeltaTime accumulates in time. The first Update at which time reaches 3 seconds
			// starts a fade for every indicator whose zone is not pressed, and started keeps this
			// from running again.
			if(!started && time>=3f) {
				// The left texture follows the zone returned by IsSingleAxis(). The right and
				// brake textures both follow GetBrakeZone().
				if(!steering.IsSingleAxis().IsPressed()){
					StartFade(LeftTexture);
				}
				if(!steering.GetBrakeZone().IsPressed()){
					StartFade(RightTexture);
				}
				if(!((ControlBase)steering).GetBrakeZone().IsPressed()){
					StartFade(BrakeTexture);
				}
				started = true;
			}
			
			// The right indicator reappears at the brake zone's clamped position on press and
			// fades on release, in the same way as the brake handling in the base class.
			if(steering.GetBrakeZone().IsPressed() != inControlRight) {
				inControlRight=steering.GetBrakeZone().IsPressed();
				if(inControlRight){
					FinishFade(RightTexture);
					RightInput.SetActiveRecursively(true);
					
					Vector2 pos=steering.GetBrakeZone().NormalizedPosition;
					ClampToScreen(RightTexture,ref pos);
					
					transformRight.position=pos;
				} else {
					StartFade(RightTexture);
				}
			}
			
			if(steering.IsSingleAxis().IsPressed() != inControlLeft) {
				inControlLeft=steering.IsSingleAxis().IsPressed();
				if(inControlLeft){
					FinishFade(LeftTexture);
					LeftInput.SetActiveRecursively(true);
					
					Vector2 pos=steering.IsSingleAxis().NormalizedPosition;
					ClampToScreen(LeftTexture,ref pos);
					
					transformLeft.position=pos;
				} else {
					StartFade(LeftTexture);
				}
			}
			return true;
		}
	}
	
	public class PadTouchControls:TouchControls
	{
		private bool started;
		protected ThumbControl ThumbInput;
		private Vector2 thumbSize;
		protected Transform PadTransform;
		protected Transform ThumbTransform;
		private bool inControlDrive;
		private float time;
		private bool activated;
		
		public PadTouchControls(ControlBase input):base(input)
		{
			PadTransform = PadBackground.transform;
			ThumbTransform = PadThumb.transform;
			// Converts the thumb's pixel size into screen fractions. For example, 64×64 pixels on
			// a 1280×720 screen gives (0.05, 0.0889).
			thumbSize = new Vector2(PadThumb.pixelInset.width / Screen.width, PadThumb.pixelInset.height / Screen.height);
			ThumbInput = input as ThumbControl;
			Vector3 padPos = new Vector3(0.25f,0.2f,0f);
			PadInput.transform.position = padPos;
			PadTransform.position = padPos;
			ThumbTransform.position = padPos;
			// In single-axis mode only the brake is shown, at the bottom-right. Otherwise the
			// brake sits above the throttle on the right edge.
			if(input.IsSingleAxis())
			{
				BrakeInput.transform.position = new Vector3(0.92f,0.1f,0f);
			}
			else
			{
				BrakeInput.transform.position = new Vector3(0.92f,0.3f,0f);
				ThrottleInput.transform.position = new Vector3(0.92f,0.1f,0f);
			}
		}
		
		public GUITexture GetPadBackground()
		{
			return PadBackground;
		}
		
		public override bool Update ()
		{
			if (!base.Update())
				return false;
			
			if(!activated){
				BrakeInput.SetActiveRecursively(true);
				// The throttle group is enabled only when the input is not single-axis, to match
				// its placement in the constructor.
				ThrottleInput.SetActiveRecursively(!((ControlBase)ThumbInput).IsSingleAxis());
				PadInput.SetActiveRecursively(true);
				activated=true;
			}
			
			time += DeltaTime;
			if(!started && time>=3f) {
				if(!ThumbInput.GetBrakeZone().IsPressed()){
					StartFade(BrakeTexture);
				}
				if(!ThumbInput.GetThrottleZone().IsPressed()){
					StartFade(ThrottleTexture);
				}
				// The pad thumb and background fade together, keyed on the zone returned by
				// IsSingleAxis().
				if(!ThumbInput.IsSingleAxis().IsPressed()){
					StartFade(PadThumb);
					StartFade(PadBackground);
				}
				started = true;
			}
			
			if(ThumbInput.IsSingleAxis().IsPressed() != inControlDrive) {
				inControlDrive=ThumbInput.IsSingleAxis().IsPressed();
				if(inControlDrive){
					FinishFade(PadBackground);
					FinishFade(PadThumb);
					PadInput.SetActiveRecursively(true);
				} else {
					StartFade(PadBackground);
					StartFade(PadThumb);
				}
			}
			
			// While the pad is held, the background is centred on DragOrigin and the thumb follows
			// the zone's position. The thumb shares the background's clamped y, so it moves only
			// horizontally.
			if(inControlDrive){
				Vector2 nextPos=ThumbInput.DragOrigin;
				Vector2 oldPos=ThumbInput.IsSingleAxis().NormalizedPosition;
				
				float xMin;
				float widthThumb;
				float yMin;
				float yMax;
				Vector2 normalThumb;
				
				// xMin is half the pad's width and widthThumb is half the thumb's width, both as
				// screen fractions. Their difference is the largest horizontal offset the thumb
				// may have from the origin. For example, 200 and 64 pixels on a 1280-pixel screen
				// give 0.078125 − 0.025 = 0.053125.
				xMin = PadBackground.pixelInset.width*0.5f/Screen.width;
				widthThumb = PadThumb.pixelInset.width*0.5f/Screen.width;
				
				// Keeps the pad centre at least half a thumb height from the top and bottom edges.
				// A thumb height of 0.0889 gives the range 0.0444 to 0.9556.
				yMin = thumbSize.y*0.5f;
				yMax = 1f-thumbSize.y*0.5f;
				
				if(nextPos.y < yMin)
					nextPos.y=yMin;
				else if(nextPos.y>yMax)
					nextPos.y=yMax;
				
				PadTransform.position = new Vector3 (nextPos.x, nextPos.y, 0);
				
				normalThumb = (nextPos-oldPos);
				
				// Once the horizontal drag exceeds the allowed offset, the thumb's x is set to
				// exactly that fixed distance from the origin. Because nextPos is changed only
				// after PadTransform has been placed, the background does not move with it.
				if(MathUtil.Abs (normalThumb.x) > xMin-widthThumb){
					oldPos.x=nextPos.x=nextPos.x + ( normalThumb.x>0 ? widthThumb-xMin : xMin - widthThumb);
				}
				oldPos.y = nextPos.y;
				ThumbTransform.position = new Vector3 (oldPos.x, oldPos.y, 0);
			}
			return true;
		}
	}
	
	public class PedalTouchControls:TouchControls
	{
		private bool singleAxis;
		private bool started;
		private float time;
		private bool activated;
		
		public PedalTouchControls(ControlBase input) : base(input)
		{
			singleAxis = input.IsSingleAxis();
			// The brake sits at the bottom-left in both modes. The throttle is placed at the
			// bottom-right only when the input has two axes.
			if(singleAxis)
			{
				BrakeInput.transform.position = new Vector3(0.08f,0.1f,0);
			}
			else
			{
				BrakeInput.transform.position = new Vector3(0.08f,0.1f,0);
				ThrottleInput.transform.position = new Vector3(0.92f,0.1f,0);
			}
		}
		
		public override bool Update ()
		{
			if (!base.Update ())
				return false;
			
			if(!activated)
			{
				BrakeInput.SetActiveRecursively(true);
				ThrottleInput.SetActiveRecursively(!singleAxis);
				activated = true;
			}
			time += DeltaTime;
			// Same three-second fade-out as the other controls. Pedal indicators are never moved
			// or shown again in this class after that; only the base class's press handling
			// affects them.
			if(!started && time>=3f) {
				if(!Owner.GetBrakeZone().IsPressed()){
					StartFade(BrakeTexture);
				}
				if(!Owner.GetThrottleZone().IsPressed()){
					StartFade(ThrottleTexture);
				}
				started = true;
			}
			
			return true;
		}
	}
	
	public class ReplaySpeedControls : FadeController 
	{
		public GUIText TextSpeed;

		protected SpeedButtons SpeedButtons;
		private bool inControlFaster;
		private bool started;
		protected GameObject FasterButtonObject;
		protected GameObject ReplayObject;
		protected GameObject SlowerButtonObject;
		protected GameObject ReplaySpeedObject;
		private bool inControlSlower;
		protected GUITexture FasterTexture;
		protected GUITexture SlowerTexture;
		protected GUITexture SpeedTexture;
		private float time;
		private Transform transformFaster;
		private Transform transformSlower;
		private bool replayStarted;
		
		public ReplaySpeedControls (SpeedButtons input)
		{
			this.SpeedButtons = input;
			
			GameObject inputObj = GameObject.Find("Input");
			// The input tree is switched on so that Find can reach its children. It is hidden
			// again at the end of the constructor.
			inputObj.SetActiveRecursively(true);
			this.ReplayObject = GameObject.Find("Replay");
			this.SlowerButtonObject=GameObject.Find("ButtonSlower");
			this.FasterButtonObject=GameObject.Find("ButtonFaster");
			this.ReplaySpeedObject = GameObject.Find("ReplaySpeed");
			this.SlowerTexture = GameObject.Find("Slower").GetComponent<GUITexture>();
			this.FasterTexture = GameObject.Find("Faster").GetComponent<GUITexture>();
			this.SpeedTexture = GameObject.Find("Speed").GetComponent<GUITexture>();
			this.TextSpeed=GameObject.Find("SpeedText").GetComponent<GUIText>();
			
			// The text's material is copied before its colour is set, so other objects that use
			// the original material keep their colour.
			TextSpeed.material = new Material(TextSpeed.material);
			TextSpeed.material.color=new Color(0f,0.12941177f,0.3019608f);
			
			this.BaseAlpha.Add(this.SlowerTexture, this.SlowerTexture.color.a);
			this.BaseAlpha.Add(this.FasterTexture, this.FasterTexture.color.a);
			this.BaseAlpha.Add(this.SpeedTexture, this.SpeedTexture.color.a);
			// The text's alpha is read from its material colour, not from a texture colour.
			this.BaseAlpha.Add(this.TextSpeed, this.TextSpeed.material.color.a);
			
			this.transformSlower = SlowerButtonObject.transform;
			this.transformFaster = FasterButtonObject.transform;
			transformSlower.position = new Vector3(0.08f, 0.1f,0);
			transformFaster.position = new Vector3(0.92f, 0.1f,0);
			
			//初始化完成
			inputObj.SetActiveRecursively(false);
			// Only the root is switched back on, so the replay buttons stay hidden until the first
			// Update enables them.
			inputObj.active=true;
		}
		
		public override void UpdateFrame()
		{
			// Hides the replay tree each frame except for its root, in the same way as
			// TouchControls.UpdateFrame.
			ReplayObject.SetActiveRecursively(false);
			ReplayObject.active=true;
		}
		
		public override void Layout(float scaleX,float scaleY)
		{
			base.Layout(scaleX,scaleY);
			ScaleTexture(FasterTexture,scaleX,scaleY);
			ScaleTexture(SlowerTexture,scaleX,scaleY);
			ScaleTexture(SpeedTexture,scaleX,scaleY);
		}
		
		public override bool Update()
		{
			if(!base.Update()) {
				return false;
			}
			
			if(!replayStarted){
				this.SlowerButtonObject.SetActiveRecursively(true);
				this.FasterButtonObject.SetActiveRecursively(true);
				this.ReplaySpeedObject.SetActiveRecursively(true);
				replayStarted=true;
			}
			
			time += DeltaTime;
			if(!started && time>=3f) {
				// The speed readout fades only when neither button is held at the three-second
				// mark.
				if(!SpeedButtons.SlowerButton.IsPressed() && !SpeedButtons.FasterButton.IsPressed()){
					StartFade(this.SpeedTexture);
					StartFade(this.TextSpeed);
				}
				if(!SpeedButtons.SlowerButton.IsPressed()) {
					StartFade(this.SlowerTexture);
				}
				if(!SpeedButtons.FasterButton.IsPressed()) {
					StartFade(this.FasterTexture);
				}
				started = true;
			}
			// The readout is updated only on a frame in which one of the buttons changed state. It
			// is shown while either button is held and fades once both are released.
			bool slowerChanged = false;
			bool fasterChanged = false;
			if(SpeedButtons.SlowerButton.IsPressed() != inControlSlower) {
				slowerChanged = true;
				inControlSlower=SpeedButtons.SlowerButton.IsPressed();
				if(inControlSlower){
					FinishFade(this.SlowerTexture);
					this.SlowerButtonObject.SetActiveRecursively(true);
					
					Vector2 pos=SpeedButtons.SlowerButton.NormalizedPosition;
					ClampToScreen(this.SlowerTexture,ref pos);
					
					this.transformSlower.position = pos;
				}
				else{
					StartFade(this.SlowerTexture);
				}
			}
			
			if(SpeedButtons.FasterButton.IsPressed() != inControlFaster) {
				fasterChanged = true;
				inControlFaster=SpeedButtons.FasterButton.IsPressed();
				if(inControlFaster){
					FinishFade(this.FasterTexture);
					this.FasterButtonObject.SetActiveRecursively(true);
					
					Vector2 pos=SpeedButtons.FasterButton.NormalizedPosition;
					ClampToScreen(this.FasterTexture,ref pos);
					
					this.transformFaster.position = pos;
				}
				else{
					StartFade(this.FasterTexture);
				}
			}
			if(slowerChanged || fasterChanged){
				if(inControlSlower || inControlFaster){
					FinishFade(this.TextSpeed);
					FinishFade(this.SpeedTexture);
					this.ReplaySpeedObject.SetActiveRecursively(true);
				}else{
					StartFade(this.TextSpeed);
					StartFade(this.SpeedTexture);
				}
			}
			return true;
		}
	}
	
	public class EmptyEvent : NullPhysics
	{
	
	}
	
	/// <summary>
	/// Serialized with protobuf-net tags 1 to 4. The parameterless constructor gives the serializer
	/// an instance to fill.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class WallSegment
	{
		protected const float CapHalfWidth = 0.55f;
		protected const float CapOuterWidth = 0.75f;
		
		[ProtoBuf.ProtoMember(1)]
		public int Id;
		[ProtoBuf.ProtoMember(2)]
		public float Width;
		[ProtoBuf.ProtoMember(3)]
		protected Vector3F StartPoint;
		[ProtoBuf.ProtoMember(4)]
		protected Vector3F EndPoint;
		
		public WallSegment()
		{
			
		}
		
		public WallSegment(int f,Vector3F p1,Vector3F p2)
		{
			Id = f;
			this.StartPoint = p1;
			this.EndPoint = p2;
		}
		
		/// <summary>
		/// Works in the XZ plane. The skier moves from EnableRagdoll() to ReadSplits(). A hit means
		/// the two positions lie on opposite sides of the infinite line through the wall. The
		/// crossing parameter t is the fraction of the way from StartPoint to EndPoint. For
		/// example, a wall from (0,0,0) to (10,0,0) and a move from (5,0,-1) to (5,0,1) give a =
		/// −20, b = −10, t = 0.5 and distanceOnLine = 5, which reports Along with nearPole false.
		/// </summary>
		public bool TestCollision(SkierController skier,out ContactSide side,out bool nearPole)
		{
			nearPole = false;
			//move vector ,a,b point
			Vector3F lineVec = EndPoint - StartPoint;
			// Rotating the wall direction (x, z) to (z, −x) gives a normal, and its dot product
			// with StartPoint gives the line's offset.
			ParameterRange lineNormalVec = new ParameterRange(lineVec.Z,-lineVec.X) ;
			Vector3F pos2 = skier.ReadSplits();
			Vector3F pos1 = skier.EnableRagdoll();
			Vector3F lineVec2 = pos2 - pos1;
			
			SignedLine line0 = new SignedLine(lineNormalVec,ParameterRange.Dot(lineNormalVec,new ParameterRange(StartPoint.X,StartPoint.Z)));
			//Move Cross On Line
			if(MathUtil.Sign(line0.SignedDistance(new ParameterRange(pos1.X,pos1.Z)))
				!= MathUtil.Sign(line0.SignedDistance(new ParameterRange(pos2.X,pos2.Z))))
			{
				float a = lineVec2.X * lineVec.Z - lineVec.X * lineVec2.Z;
				float b = -((pos1.X - StartPoint.X) * lineVec2.Z - (pos1.Z - StartPoint.Z) * lineVec2.X);
				float t = b/a;
				
				float length = lineVec.Magnitude();
				float distanceOnLine = length * t;
				// The cap tests run before the t tests. A crossing within 0.55 of either end
				// therefore reports a cap, even when t is slightly outside the 0 to 1 range.
				if(distanceOnLine > -CapHalfWidth && distanceOnLine<CapHalfWidth){
					side = ContactSide.StartCap;
					nearPole = true;
					return true;
				}
				if(distanceOnLine > length - CapHalfWidth && distanceOnLine < length + CapHalfWidth){
					side = ContactSide.EndCap;
					nearPole = true;
					return true;
				}
				// Crossings of the line outside the segment still return true, with side set to
				// Behind or Ahead. nearPole marks crossings within 0.75 of an end.
				if(t < 0){
					side = ContactSide.Behind;
					if(distanceOnLine > -CapOuterWidth){
						nearPole = true;
					}
				}else if(t<=1){
					side = ContactSide.Along;
					if(distanceOnLine < CapOuterWidth || distanceOnLine > length - CapOuterWidth){
						nearPole = true;
					}
				}
				else {
					side = ContactSide.Ahead;
					if(distanceOnLine < length + CapOuterWidth){
						nearPole = true;
					}
				}
				return true;
			}
			// When there is no sign change between the two positions, side is None and the method
			// returns false.
			side = ContactSide.None;
			return false;
		}
		
		public enum ContactSide
		{
			None,Behind,StartCap,Along,EndCap,Ahead
		}
	}
	
	public class RaceRules
	{
		protected RaceType RaceKind;
		protected RaceRacingState Scoring;
		
		public RaceRules(RaceType raceType)
		{
			this.RaceKind = raceType;
			// Scoring is fetched once, at construction, and is used for every later
			// disqualification.
			this.Scoring = State.GetState<RaceRacingState>();
		}
		
		/// <summary>
		/// Only MINIMODE_ROWDY gets its own rules. Every other mode uses the base RaceRules.
		/// </summary>
		public static RaceRules Create(GameMode gameMode, RaceType raceType)
		{
			switch(gameMode)
			{
				case GameMode.MINIMODE_ROWDY:
					return new MiniRowdyRules(raceType);
			}
			
			return new RaceRules(raceType);
		}
		
		public virtual void DisqualifyOnCrash(){
			// Disqualification applies only to QUALIFYING and TOURNAMENT races. All other race
			// types ignore crashes.
			bool rightRace = RaceKind==RaceType.QUALIFYING || RaceKind== RaceType.TOURNAMENT;
			if(rightRace){
				Scoring.Disqualify(DisqualifiedState.DisqualifiedReason.REASON_CRASH);
			}
		}
		
		public virtual void DisqualifyOnMissedFlag(MissedFlagEvent missedFlag)
		{
			bool rightRace = RaceKind==RaceType.QUALIFYING || RaceKind== RaceType.TOURNAMENT;
			if(rightRace){
				Scoring.Disqualify(DisqualifiedState.DisqualifiedReason.REASON_FLAGMISSED);
			}
		}
	}
	/// <summary>
	/// Overrides both hooks with empty bodies, so this mode never disqualifies.
	/// </summary>
	public class MiniRowdyRules : RaceRules
	{
		public MiniRowdyRules(RaceType raceType):base(raceType){}
		public override void DisqualifyOnCrash(){}
		public override void DisqualifyOnMissedFlag(MissedFlagEvent missedFlag){}
	}
}
