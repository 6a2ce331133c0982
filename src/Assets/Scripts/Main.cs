/// <summary>
/// Runs the app's screen flow as a Unity component: a sibling Model owns the current screen and
/// calls back through MainController, while events raised by laserDials update NGUI widgets. Each
/// frame, Update either drives the soft-foot camera and readout or eases the camera toward the
/// active screen's position and target. It then refreshes the live sensor values, the
/// laser-adjustment arrows and the alignment view. Soft-foot measuring is a chain of coroutines
/// that visits feet 1 to 4 and ends on an overview. Popups and the settings drawer share a dark
/// mask gated by stackedPopups, so each popup that raises that counter must lower it again when it
/// is dismissed.
/// </summary>
public class Main : UnityEngine.MonoBehaviour, MainController
{
    public UnityEngine.GameObject motor;
    public UnityEngine.GameObject axel;
    public UnityEngine.Material motorFallback;
    public UnityEngine.Material axelFallback;
    public UnityEngine.GameObject SoftfootDoneSymbol;
    public UnityEngine.GameObject SoftfootFinishedButton;
    public UnityEngine.GameObject Softfoot1Button;
    public UnityEngine.GameObject Softfoot2Button;
    public UnityEngine.GameObject Softfoot3Button;
    public UnityEngine.GameObject Softfoot4Button;
    public UnityEngine.GameObject SoftfootValue;
    public UILabel Softfoot1Label;
    public UILabel Softfoot2Label;
    public UILabel Softfoot3Label;
    public UILabel Softfoot4Label;
    public UILabel SoftfootLabel;
    public UnityEngine.GameObject startMenuPanel;
    public UnityEngine.GameObject softfootPanel;
    public UnityEngine.GameObject numpadPanel;
    public UnityEngine.GameObject shimsPanel;
    public UILabel S2MLabel;
    public UILabel C2MLabel;
    public UILabel M2FLabel;
    public UILabel F2FLabel;
    public UnityEngine.GameObject arrowBackground;
    public UnityEngine.GameObject S2MArrow;
    public UnityEngine.GameObject C2MArrow;
    public UnityEngine.GameObject M2FArrow;
    public UnityEngine.GameObject F2FArrow;
    public UnityEngine.GameObject center;
    public UnityEngine.GameObject rotatingShaft;
    public UnityEngine.GameObject tdUnits;
    public UnityEngine.GameObject rotatingGhost;
    public UnityEngine.GameObject settingsDrawer;
    public UnityEngine.GameObject hideSettingsButton;
    public UnityEngine.GameObject settingsPanel;
    public UnityEngine.GameObject settingsButton;
    public UnityEngine.GameObject settingsDarkMask;
    public UnityEngine.GameObject softfootDarkMask;
    /// <summary>
    /// Set by fadeInDarkMask once the mask is activated and its fade has begun, and cleared by
    /// fadeOutDarkMask after the mask is hidden. Both coroutines test it, so a second fade-in while
    /// the mask is up, or a fade-out while it is down, does nothing.
    /// </summary>
    bool settingsDarkMaskShowing;
    public UnityEngine.GameObject inclinometerCheckMark;
    public UnityEngine.GameObject autosaveCheckMark;
    public UnityEngine.GameObject mmButton;
    public UnityEngine.GameObject mmCheckmarkFirstTime;
    public UnityEngine.GameObject inchButton;
    public UnityEngine.GameObject inchCheckmarkFirstTime;
    public UnityEngine.GameObject inchCheckmark;
    public UnityEngine.GameObject mmCheckmark;
    public UILabel versionLabel;
    /// <summary>
    /// Number of open popups and drawers that share the settings dark mask. fadeInDarkMask only
    /// fades in at zero, and fadeOutDarkMask only fades out at zero or one. Every decrement in this
    /// class is guarded by a greater-than-zero check, so the count cannot go negative.
    /// </summary>
    int stackedPopups;
    public UnityEngine.GameObject autoConnect;
    /// <summary>
    /// Counts ShowBluetoothErrorPopup calls since the last DismissBTErrorPopup. Only the call that
    /// finds it at 0 opens the popup; later calls just increase it.
    /// </summary>
    int btErrorCount;
    public UnityEngine.GameObject noHitPopup;
    /// <summary>
    /// Guards ShowNoHitPopup and DismissNoHitPopup so that each toggles the popup's TweenOffset
    /// exactly once per show or dismiss.
    /// </summary>
    bool showingNoHitPopup;
    public UnityEngine.GameObject SoftGuideRight;
    public UnityEngine.GameObject ClosePopupButtonRight;
    public UnityEngine.GameObject remeasSoftfootButton;
    public UnityEngine.GameObject lowBatteryPopup;
    /// <summary>
    /// Stops OnLowBattery from reopening its popup. It is cleared on pause and quit, and by
    /// UpdateBattery once both batteries read 50 or more with neither warning flag set.
    /// </summary>
    bool lowBatteryPopupShown;
    public UnityEngine.GameObject noBTPopup;
    /// <summary>
    /// Set while the Bluetooth error popup is open. OnConnectionChanged uses it to close that popup
    /// as soon as a connection comes up.
    /// </summary>
    bool showingBluetoothError;
    public UnityEngine.GameObject btDismissButton;
    public UnityEngine.GameObject searchingActivity;
    public UnityEngine.GameObject popupSBattery;
    public UnityEngine.GameObject popupMBattery;
    public UnityEngine.GameObject threeClockPopup;
    /// <summary>
    /// True while the 3 o'clock tilt popup raised by UpdateAlignments is up.
    /// </summary>
    bool threeClockShowing;
    public UnityEngine.GameObject twelveClockPopup;
    /// <summary>
    /// True while the 12 o'clock tilt popup raised by updateSoftfoot is up.
    /// </summary>
    bool twelveClockShowing;
    public LaserDials laserDials;
    /// <summary>
    /// Names the device row ("D1", "D2" or "D3") that holds or is opening the connection, or null
    /// when there is none. The row's index matches the foundDevices entry handed to connectSensors.
    /// StartBTDiscovery only scans while this is null.
    /// </summary>
    string connectedDevice;
    public UnityEngine.GameObject searchingAnimation;
    public UnityEngine.GameObject D1;
    public UILabel D1Text;
    public UnityEngine.GameObject D1Checkmark;
    public UnityEngine.GameObject D1DeviceInfo;
    public UnityEngine.GameObject D1MBatterySprite;
    public UnityEngine.GameObject D1SBatterySprite;
    public UnityEngine.GameObject D2;
    public UILabel D2Text;
    public UnityEngine.GameObject D2Checkmark;
    public UnityEngine.GameObject D2DeviceInfo;
    public UnityEngine.GameObject D2MBatterySprite;
    public UnityEngine.GameObject D2SBatterySprite;
    public UnityEngine.GameObject D3;
    public UILabel D3Text;
    public UnityEngine.GameObject D3Checkmark;
    public UnityEngine.GameObject D3DeviceInfo;
    public UnityEngine.GameObject D3MBatterySprite;
    public UnityEngine.GameObject D3SBatterySprite;
    public UnityEngine.GameObject stopSigns;
    public UnityEngine.GameObject S_green;
    public UnityEngine.GameObject S_red;
    public UnityEngine.GameObject M_green;
    public UnityEngine.GameObject M_red;
    public UnityEngine.GameObject SMValues;
    public UILabel SValueLabel;
    public UILabel MValueLabel;
    /// <summary>
    /// Mirrors the last OnLaserAdjusted value. Update copies the live S and M readings into their
    /// labels only while this and laserDials.measuring are both true.
    /// </summary>
    bool laserAdjusted;
    /// <summary>
    /// Set on pause so that the next resume re-subscribes the handlers. A resume with no matching
    /// pause would otherwise add each handler a second time, since Start already subscribed them.
    /// </summary>
    bool applicationPaused;
    /// <summary>
    /// True when the last OnLaserHitChanged saw both S and M lasers hitting. It gates the sample
    /// buttons and the delayed hiding of the traffic lights.
    /// </summary>
    bool laserHit;
    /// <summary>
    /// While true, Update calls UpdateManualLaserAdjustment every frame. The dial screens and
    /// OnSamplingStop set it; other screens, TakeSample and both return methods clear it.
    /// </summary>
    bool adjustingLasersManually = false;
    public UnityEngine.GameObject SampleButton9;
    public UnityEngine.GameObject SampleButton12;
    public UnityEngine.GameObject SampleButton3;
    public UnityEngine.GameObject numberDisplay;
    public UILabel numberDisplayLabel;
    public UnityEngine.GameObject numpadDialInput;
    public UnityEngine.GameObject numpadPosNegDisabled;
    public UnityEngine.GameObject checkmarkButton;
    public UnityEngine.GameObject startDialReadingButton;
    public UnityEngine.GameObject softfootButton;
    public UnityEngine.GameObject returnToReviewButton;
    public UnityEngine.GameObject returnToReviewButtonResult;
    public UnityEngine.GameObject returnToReviewButtonAlignment;
    public UnityEngine.GameObject returnToReviewButtonShims;
    public UnityEngine.GameObject tapeMeasure;
    public UnityEngine.GameObject yellowTapeMeasure;
    public UnityEngine.GameObject whiteShimsButton;
    public UnityEngine.GameObject yellowShimsButton;
    public UnityEngine.GameObject yellowAdjustMotorButton;
    public UIButton reviewButtonSample;
    public UnityEngine.GameObject activitySpinner;
    public UnityEngine.GameObject samplePanel;
    public UnityEngine.GameObject cw9;
    public UnityEngine.GameObject ccw9;
    public UnityEngine.GameObject cw12;
    public UnityEngine.GameObject ccw12;
    public UnityEngine.GameObject cw3;
    public UnityEngine.GameObject ccw3;
    public UnityEngine.GameObject resultPanel;
    public UILabel frontVerticalLabel;
    public UILabel rearVerticalLabel;
    public UILabel frontHorizontalLabel;
    public UILabel rearHorizontalLabel;
    public UILabel horizontalAngleDivision;
    public UILabel verticalAngleDivision;
    public UnityEngine.GameObject horizontalCheckmark;
    public UnityEngine.GameObject verticalCheckmark;
    /// <summary>
    /// Background that ActivateResultScreen last chose for this tile. It is kept so that the next
    /// call and DeactivateGUI can hide it; the same holds for the other three result tiles and for
    /// each tile's icon field. It stays null until the result screen has been shown once.
    /// </summary>
    UnityEngine.GameObject angleHorizontal;
    public UnityEngine.GameObject angleHorizontalError;
    public UnityEngine.GameObject angleHorizontalGreen;
    public UnityEngine.GameObject angleHorizontalRed;
    public UnityEngine.GameObject angleHorizontalYellow;
    public UILabel angleHorizontalLabel;
    UnityEngine.GameObject angleHorizontalIcon;
    public UnityEngine.GameObject angleHorizontalGreenPositive;
    public UnityEngine.GameObject angleHorizontalGreenNegative;
    public UnityEngine.GameObject angleHorizontalWhitePositive;
    public UnityEngine.GameObject angleHorizontalWhiteNegative;
    UnityEngine.GameObject angleVertical;
    public UnityEngine.GameObject angleVerticalError;
    public UnityEngine.GameObject angleVerticalGreen;
    public UnityEngine.GameObject angleVerticalRed;
    public UnityEngine.GameObject angleVerticalYellow;
    public UILabel angleVerticalLabel;
    UnityEngine.GameObject angleVerticalIcon;
    public UnityEngine.GameObject angleVerticalGreenPositive;
    public UnityEngine.GameObject angleVerticalGreenNegative;
    public UnityEngine.GameObject angleVerticalWhitePositive;
    public UnityEngine.GameObject angleVerticalWhiteNegative;
    UnityEngine.GameObject offsetHorizontal;
    public UnityEngine.GameObject offsetHorizontalError;
    public UnityEngine.GameObject offsetHorizontalGreen;
    public UnityEngine.GameObject offsetHorizontalRed;
    public UnityEngine.GameObject offsetHorizontalYellow;
    public UILabel offsetHorizontalLabel;
    UnityEngine.GameObject offsetHorizontalIcon;
    public UnityEngine.GameObject offsetHorizontalGreenPositive;
    public UnityEngine.GameObject offsetHorizontalGreenNegative;
    public UnityEngine.GameObject offsetHorizontalWhitePositive;
    public UnityEngine.GameObject offsetHorizontalWhiteNegative;
    UnityEngine.GameObject offsetVertical;
    public UnityEngine.GameObject offsetVerticalError;
    public UnityEngine.GameObject offsetVerticalGreen;
    public UnityEngine.GameObject offsetVerticalRed;
    public UnityEngine.GameObject offsetVerticalYellow;
    public UILabel offsetVerticalLabel;
    UnityEngine.GameObject offsetVerticalIcon;
    public UnityEngine.GameObject offsetVerticalGreenPositive;
    public UnityEngine.GameObject offsetVerticalGreenNegative;
    public UnityEngine.GameObject offsetVerticalWhitePositive;
    public UnityEngine.GameObject offsetVerticalWhiteNegative;
    public UILabel filenameLabel;
    /// <summary>
    /// Arrow that ActivateShimsScreen chose for the front foot, or null when the arrow code was 0.
    /// DeactivateGUI null-checks it before hiding it, and shimsArrowRear works the same way for the
    /// rear foot.
    /// </summary>
    UnityEngine.GameObject shimsArrowFront;
    UnityEngine.GameObject shimsArrowRear;
    public UnityEngine.GameObject shimsArrowFrontAdd;
    public UnityEngine.GameObject shimsArrowFrontRemove;
    public UnityEngine.GameObject shimsArrowRearAdd;
    public UnityEngine.GameObject shimsArrowRearRemove;
    public UnityEngine.GameObject shimsArrowFrontAddSmall;
    public UnityEngine.GameObject shimsArrowFrontRemoveSmall;
    public UnityEngine.GameObject shimsArrowRearAddSmall;
    public UnityEngine.GameObject shimsArrowRearRemoveSmall;
    public UnityEngine.GameObject shimsCheckmarkCenter;
    public UILabel shimsFrontLabel;
    public UILabel shimsRearLabel;
    /// <summary>
    /// While true, Update calls UpdateAlignments every frame. ActivateAlignmentScreen sets it; the
    /// MachineName screen, ReturnToReview and ReturnToStart clear it.
    /// </summary>
    bool alignmentActive;
    public UnityEngine.GameObject alignmentPanel;
    public UILabel horiAlignAngleLabel;
    public UILabel horiAlignDivision;
    /// <summary>
    /// Background and icon that UpdateAlignments currently shows for the angle tile, with the
    /// matching pair below for the offset tile. Every frame the previous pair is hidden before a
    /// new pair is chosen, so only one colour is visible at a time.
    /// </summary>
    UnityEngine.GameObject alignAngleBackground;
    UnityEngine.GameObject alignAngleIcon;
    public UnityEngine.GameObject alignAngleBackgroundGreen;
    public UnityEngine.GameObject alignAngleBackgroundRed;
    public UnityEngine.GameObject alignAngleBackgroundYellow;
    public UnityEngine.GameObject alignAngleGreenNegative;
    public UnityEngine.GameObject alignAngleGreenPositive;
    public UnityEngine.GameObject alignAngleWhiteNegative;
    public UnityEngine.GameObject alignAngleWhitePositive;
    public UILabel horiAlignOffsetLabel;
    UnityEngine.GameObject horiOffsetBackground;
    UnityEngine.GameObject horiOffsetIcon;
    public UnityEngine.GameObject horiOffsetBackgroudGreen;
    public UnityEngine.GameObject horiOffsetBackgroudRed;
    public UnityEngine.GameObject horiOffsetBackgroudYellow;
    public UnityEngine.GameObject horiOffsetGreenNegative;
    public UnityEngine.GameObject horiOffsetGreenPositive;
    public UnityEngine.GameObject horiOffsetWhiteNegative;
    public UnityEngine.GameObject horiOffsetWhitePositive;
    public UILabel leftHoriLabel;
    public UILabel rightHoriLabel;
    /// <summary>
    /// Arrow shown per foot on the alignment screen. UpdateAlignments hides the previous arrow each
    /// frame and only shows a new one for codes ±1 to ±3, so a code of 0 leaves no arrow visible.
    /// </summary>
    UnityEngine.GameObject alignLeftArrow;
    UnityEngine.GameObject alignRightArrow;
    public UnityEngine.GameObject leftDownSmall;
    public UnityEngine.GameObject leftDownMid;
    public UnityEngine.GameObject leftDownBig;
    public UnityEngine.GameObject leftUpSmall;
    public UnityEngine.GameObject leftUpMid;
    public UnityEngine.GameObject leftUpBig;
    public UnityEngine.GameObject rightDownSmall;
    public UnityEngine.GameObject rightDownMid;
    public UnityEngine.GameObject rightDownBig;
    public UnityEngine.GameObject rightUpSmall;
    public UnityEngine.GameObject rightUpMid;
    public UnityEngine.GameObject rightUpBig;
    public UnityEngine.GameObject threeOClockBackground;
    public UnityEngine.GameObject twelveOClockBackground;
    /// <summary>
    /// Objects hidden by ReturnToReview and ReturnToStart; entries that are null are skipped.
    /// </summary>
    public UnityEngine.GameObject[] gameObjectsToReset;
    public UnityEngine.GameObject reviewLogo;
    public UnityEngine.GameObject sampleLogo;
    /// <summary>
    /// Makes Update open the touch keyboard only once per visit to the MachineName screen.
    /// ActiveScreenWillChange clears it when that screen is left, so the next visit opens a fresh
    /// keyboard.
    /// </summary>
    bool isKeyboardOpen;
    UnityEngine.TouchScreenKeyboard keyboard;
    Model model;
    OffAxisProjection offAxisProjection;
    /// <summary>
    /// Camera projection and world-to-camera matrices captured in Awake, before any off-axis
    /// projection is applied. ActivateMenuScreenGUI blends back to these two when the camera leaves
    /// a distance-input screen.
    /// </summary>
    UnityEngine.Matrix4x4 standardProjectionMatrix;
    UnityEngine.Matrix4x4 standardWorldToCameraMatrix;
    MatrixBlender blender;

    /// <summary>
    /// Update hands each frame to updateSoftfoot only while this is true and the active screen id
    /// is Softfoot.
    /// </summary>
    public bool softfootactive;
    /// <summary>
    /// Point the camera looks at during soft-foot mode. ZoomFoot and the exit coroutines move it
    /// along x for each foot, then back to the origin.
    /// </summary>
    public UnityEngine.Transform mytarget;
    /// <summary>
    /// Foot being measured, 1 to 4, or 0 when none is. updateSoftfoot only acts for 1 to 4, and
    /// confirmSoftfoot uses it to choose the next step.
    /// </summary>
    int activefoot;
    /// <summary>
    /// Set when the fourth foot's overview is reached. ActivateGUI and endSoftfootView3 then show
    /// SoftfootDoneSymbol on the Review screen.
    /// </summary>
    bool softfootDone;
    /// <summary>
    /// Once the user closes the 12 o'clock popup, updateSoftfoot stops reopening it for the rest of
    /// the soft-foot session. endSoftfootView3 clears it again.
    /// </summary>
    bool twelveClockPopupDismissed;
    /// <summary>
    /// Latest list from getAvailableSensorPairs. Indexes 0, 1 and 2 feed rows D1, D2 and D3; the
    /// list starts empty.
    /// </summary>
    string[] foundDevices = new string[0];
    /// <summary>
    /// Base delay in seconds for soft-foot transitions. measureFoot waits 1, 3 or 5 times this
    /// value, which is 0.5, 1.5 or 2.5 s.
    /// </summary>
    float myTweenTime = 0.5f;
    /// <summary>
    /// Soft-foot label text from the previous frame. updateSoftfoot compares it with the new text
    /// to catch the single frame on which a value replaces a text containing "--".
    /// </summary>
    string previousLabel = string.Empty;

    void Awake()
    {
        // Looks up the chrome shader by name. On devices that cannot run it, the motor and axle
        // are switched to their fallback materials.
        UnityEngine.Shader shader = UnityEngine.Shader.Find("RedDotGames/Mobile/Chrome");

        if (!shader.isSupported)
        {
            this.motor.renderer.material = this.motorFallback;
            this.axel.renderer.material = this.axelFallback;
        }

        // Model must sit on the same GameObject. It is linked back here so that it can call the
        // MainController methods, such as ActiveScreenDidChange and RefreshGUI, on this object.
        this.model = (Model)this.GetComponent(typeof(Model));
        this.model.MainController = this;
        this.SetupSettingsDrawer();
        // Runs in Awake so the standard camera matrices are captured before any screen change
        // blends in a custom projection.
        this.SetupCustomProjectionMatrix();
        // Keeps the display awake for as long as the app runs.
        UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;

        // Shows the static bundleVersion constant declared further down this class.
        versionLabel.text = "version " + bundleVersion;
    }

    void Start()
    {
        // Syncs laserDials' inch flag with the unit stored in the model, so sensor strings and
        // model values use the same unit from the first frame.
        if (model.DisplayLenghtUnit == LengthUnit.IMPERIAL) {
            laserDials.inch = true;
        } else {
            laserDials.inch = false;
        }

        // On screens with an aspect ratio up to 1.5, such as 4:3 at 1.33, the three popups are
        // drawn at 80%. A 16:9 screen at 1.78 keeps them at full size.
        if (UnityEngine.Camera.main.aspect <= 1.5f)
        {
            noHitPopup.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 1f);
            noBTPopup.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 1f);
            lowBatteryPopup.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 1f);
        }

        // This same set of nine handlers is removed in OnApplicationPause and OnApplicationQuit
        // and added back on resume. A handler added here has to be added to all of those lists
        // too, or it would fire twice after a resume or stay attached on quit.
        this.laserDials.OnConnectionChanged += OnConnectionChanged;
        this.laserDials.OnDiscoveryChanged += OnDiscoveryChanged;
        this.laserDials.OnBattery += OnBatteryChanged;
        this.laserDials.OnLaserHitChanged += OnLaserHitChanged;
        this.laserDials.OnLaserAdjusted += OnLaserAdjusted;
        this.laserDials.OnSamplingStop += OnSamplingStop;
        this.laserDials.OnLowBattery += OnLowBattery;
        this.laserDials.OnBluetoothError += OnBluetoothError;
        this.laserDials.OnAutoconnectStarted += OnAutoconnectStarted;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // On pause every handler is detached, and lowBatteryPopupShown is cleared so that the
        // low-battery popup can appear again after the app resumes.
        if (pauseStatus)
        {
            this.applicationPaused = true;
            this.laserDials.OnConnectionChanged -= OnConnectionChanged;
            this.laserDials.OnDiscoveryChanged -= OnDiscoveryChanged;
            this.laserDials.OnBattery -= OnBatteryChanged;
            this.laserDials.OnLaserHitChanged -= OnLaserHitChanged;
            this.laserDials.OnLaserAdjusted -= OnLaserAdjusted;
            this.laserDials.OnSamplingStop -= OnSamplingStop;
            this.laserDials.OnLowBattery -= OnLowBattery;
            this.laserDials.OnBluetoothError -= OnBluetoothError;
            this.laserDials.OnAutoconnectStarted -= OnAutoconnectStarted;
            this.lowBatteryPopupShown = false;
        }
        else if (this.applicationPaused)
        {
            this.applicationPaused = false;
            this.laserDials.OnConnectionChanged += OnConnectionChanged;
            this.laserDials.OnDiscoveryChanged += OnDiscoveryChanged;
            this.laserDials.OnBattery += OnBatteryChanged;
            this.laserDials.OnLaserHitChanged += OnLaserHitChanged;
            this.laserDials.OnLaserAdjusted += OnLaserAdjusted;
            this.laserDials.OnSamplingStop += OnSamplingStop;
            this.laserDials.OnLowBattery += OnLowBattery;
            this.laserDials.OnBluetoothError += OnBluetoothError;
            this.laserDials.OnAutoconnectStarted += OnAutoconnectStarted;
        }
    }

    void OnApplicationQuit()
    {
        // Detaches the same nine handlers that Start attached.
        this.laserDials.OnConnectionChanged -= OnConnectionChanged;
        this.laserDials.OnDiscoveryChanged -= OnDiscoveryChanged;
        this.laserDials.OnBattery -= OnBatteryChanged;
        this.laserDials.OnLaserHitChanged -= OnLaserHitChanged;
        this.laserDials.OnLaserAdjusted -= OnLaserAdjusted;
        this.laserDials.OnSamplingStop -= OnSamplingStop;
        this.laserDials.OnLowBattery -= OnLowBattery;
        this.laserDials.OnBluetoothError -= OnBluetoothError;
        this.laserDials.OnAutoconnectStarted -= OnAutoconnectStarted;
        this.lowBatteryPopupShown = false;
    }

    public void DialsKitInfoButtonClicked()
    {
        // Passes the info page address to the platform, which opens it outside the app.
        UnityEngine.Application.OpenURL("http://www.dialskit-info.example");
    }

    public void softfootButtonClicked()
    {
        // Runs as a coroutine because the soft-foot setup waits for the camera zoom before showing
        // the panel.
        this.StartCoroutine(this.setSoftfootView());
    }

    System.Collections.IEnumerator setSoftfootView()
    {
        // Shows the live S and M readouts and resets the stored soft-foot values in laserDials
        // before the camera starts to move.
        NGUITools.SetActive(this.SMValues, true);

        laserDials.resetSoftfootMeasure();
        // Shows the traffic lights with the current hit state and hides them 2 s later if both
        // lasers still hit.
        DismissTrafficLights();
        
        // Drops any custom or blended projection so that the iTween camera moves below render with
        // the camera's plain matrices.
        this.camera.ResetProjectionMatrix();
        this.camera.ResetWorldToCameraMatrix();
        // softfootactive together with the soft-foot screen make Update call updateSoftfoot
        // instead of easing the camera toward a screen position.
        softfootactive = true;
        this.model.ActiveScreen = this.model.softfootScreen;
        NGUITools.SetActive(this.startMenuPanel, false);
        NGUITools.SetActive(this.SoftfootDoneSymbol, false);
        NGUITools.SetActive(this.ClosePopupButtonRight, true);

        // activefoot is set before the zoom, so updateSoftfoot already aims the camera at the
        // moving target and reads the foot 1 value.
        activefoot = 1;
        this.StartCoroutine(this.ZoomFoot(1));

        // Waits 1.5 s, which is longer than ZoomFoot's 1 s camera move, before the panel appears.
        // The finish and remeasure buttons stay hidden until all four feet are done.
        yield return new UnityEngine.WaitForSeconds(1.5f);
        NGUITools.SetActive(this.softfootPanel, true);
        NGUITools.SetActive(this.SoftfootFinishedButton, false);
        NGUITools.SetActive(this.remeasSoftfootButton, false);
        // For foot 1, measureFoot waits one more myTweenTime, 0.5 s, then starts the measurement.
        this.StartCoroutine(this.measureFoot(1));
    }

    public void confirmSoftfoot()
    {
        // Stops the foot currently being measured before moving on. Feet 1 to 3 advance to the
        // next foot, foot 4 opens the overview, and any other value, such as 0 after an abort,
        // only stops the measurement.
        laserDials.stopSoftfootMeasure();
        switch (activefoot)
        {
            case 1:
                this.StartCoroutine(this.measureFoot(2));
                break;
            case 2:
                this.StartCoroutine(this.measureFoot(3));
                break;
            case 3:
                this.StartCoroutine(this.measureFoot(4));
                break;
            case 4:
                this.StartCoroutine(this.setSoftfootOverview());
                break;
            default:
                break;
        }
    }

    /**
     * Shows the soft foot value.
     */
    System.Collections.IEnumerator showSoftfootValue()
    {
        // After half a second, fades the value box and its label back in if the box is active but
        // faded below half alpha by an earlier foot; otherwise it activates the box.
        yield return new UnityEngine.WaitForSeconds(.5f);

        if (NGUITools.GetActive(SoftfootValue) && SoftfootValue.GetComponent<TweenAlpha>().alpha < 0.5f) {
            SoftfootValue.GetComponent<TweenAlpha>().Play(true);
            SoftfootLabel.GetComponent<TweenAlpha>().Play(true);
        } else {
            NGUITools.SetActive(this.SoftfootValue, true);
        }
    }

    System.Collections.IEnumerator measureFoot(short footnumber)
    {
        // Set before the first yield, so updateSoftfoot reads the new foot's value from this frame
        // on.
        activefoot = footnumber;

        // For feet 2 to 4, fades out the previous foot's value and the guide and starts the zoom
        // to the new foot.
        if (footnumber > 1)
        {
            this.SoftfootValue.GetComponent<TweenAlpha>().Play(false);
            this.SoftfootLabel.GetComponent<TweenAlpha>().Play(false);
            DismissSoftGuideRight();
            this.StartCoroutine(ZoomFoot(footnumber));
        }
        
        // Delays per foot: foot 1 waits 0.5 s, because setSoftfootView already waited 1.5 s. Foot
        // 3 waits 5 × 0.5 = 2.5 s, because ZoomFoot leaves its camera in place and updateSoftfoot
        // turns the camera around the target instead. Feet 2 and 4 wait 1.5 s.
        if (footnumber == 1)
        {
            yield return new UnityEngine.WaitForSeconds(myTweenTime);
        }
        else
        {
            if (footnumber == 3)
            {
                yield return new UnityEngine.WaitForSeconds(5 * myTweenTime);
            }
            else
            {
                yield return new UnityEngine.WaitForSeconds(3 * myTweenTime);
            }
        }
        
        // Start measuring the foot.
        NGUITools.SetActive(this.SoftfootFinishedButton, false);
        NGUITools.SetActive(this.remeasSoftfootButton, false);
        this.StartCoroutine(this.showSoftfootValue());
        // Starts measuring foot 1 to 4 in laserDials. confirmSoftfoot, the abort path or the
        // overview stops it again.
        laserDials.startSoftfootMeasure(activefoot);
    }

    public void Dismiss12clockPopup()
    {
        // Acts only while the popup is up. twelveClockPopupDismissed keeps updateSoftfoot from
        // reopening the popup during this session even if the tilt stays out of range.
        if (twelveClockShowing)
        {
            twelveClockPopupDismissed = true;
            EnableSystemButtons();
            twelveClockShowing = false;
            // Started before the decrement, so fadeOutDarkMask sees a count that still includes
            // this popup; when it is the only one, the count is 1 and the mask fades out.
            this.StartCoroutine(fadeOutDarkMask());

            if (stackedPopups > 0)
            {
                stackedPopups--;
            }
            this.twelveClockPopup.GetComponent<TweenAlpha>().Play(false);
        }
    }

    /**
     * Dismisses the softfoot panel using an abortbutton if exits.
     */
    public void abortSoftfootButtonClicked()
    {
        // Closes any 12 o'clock popup, zeroes activefoot so that updateSoftfoot stops, hides the
        // guide, the value label and the close button, stops measuring, and then runs the normal
        // exit sequence. Any exception is written to the log instead of being thrown.
        try
        {
            if (twelveClockShowing)
            {
                Dismiss12clockPopup();
            }
            activefoot = 0;
            DismissSoftGuideRight();
            SoftfootLabel.alpha = 0f;
            NGUITools.SetActive(ClosePopupButtonRight, false);

            laserDials.stopSoftfootMeasure();

            endSoftfootButtonClicked();
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log("tmk 1 " + e.Message);
        }
    }

    System.Collections.IEnumerator setSoftfootOverview()
    {
        //check for popup and dismiss it
        if (twelveClockShowing)
        {
            // Closes the tilt popup before the overview, since updateSoftfoot stops checking the
            // tilt once activefoot is 0.
            Dismiss12clockPopup();
        }

        // endSoftfootView3 and ActivateGUI read this to show the done symbol on the Review screen.
        softfootDone = true;

        // A foot value of 0 stops updateSoftfoot from aiming the camera, refreshing the label and
        // checking the tilt.
        activefoot = 0;
        DismissSoftGuideRight();
        this.SoftfootValue.GetComponent<TweenAlpha>().Play(false);
        this.SoftfootLabel.GetComponent<TweenAlpha>().Play(false);

        //Darken the background
        this.StartCoroutine(fadeInDarkMask2());
        yield return new UnityEngine.WaitForSeconds(myTweenTime);

        NGUITools.SetActive(this.SMValues, false);
        NGUITools.SetActive(this.stopSigns, false);
        //Overwrite labels somewhere
        this.Softfoot1Label.text = laserDials.getSoftfoot1String();
        this.Softfoot2Label.text = laserDials.getSoftfoot2String();
        this.Softfoot3Label.text = laserDials.getSoftfoot3String();
        this.Softfoot4Label.text = laserDials.getSoftfoot4String();

        this.camera.ResetProjectionMatrix();
        this.camera.ResetWorldToCameraMatrix();

        // Moves the first camera returned by GetComponentsInChildren at once (time 0) to a local
        // position of 17, 60, -1, and rotates it 90 degrees about x, so it looks straight down on
        // all four feet.
        iTween.MoveTo(this.camera.GetComponentsInChildren<UnityEngine.Camera>()[0].gameObject,
            iTween.Hash("x", 17f, "y", 60f, "z", -1f, "easeType", "easeInSine", "time", 0f, "islocal", true));
        iTween.RotateTo(this.camera.GetComponentsInChildren<UnityEngine.Camera>()[0].gameObject,
            iTween.Hash("x", 90f, "y", 0f, "z", 0f, "easeType", "easeInSine", "time", 0f, "islocal", true));

        // For each of the four buttons, a button still active but faded below half alpha, for
        // example after remeasureSoftfoot, is faded in with its label; otherwise it is simply
        // activated.
        if (NGUITools.GetActive(Softfoot1Button) && Softfoot1Button.GetComponent<TweenAlpha>().alpha < 0.5f) {
            Softfoot1Button.GetComponent<TweenAlpha>().Play(true);
            Softfoot1Label.GetComponent<TweenAlpha>().Play(true);
        } else {
            NGUITools.SetActive(this.Softfoot1Button, true);
        }
        if (NGUITools.GetActive(Softfoot2Button) && Softfoot2Button.GetComponent<TweenAlpha>().alpha < 0.5f) {
            Softfoot2Button.GetComponent<TweenAlpha>().Play(true);
            Softfoot2Label.GetComponent<TweenAlpha>().Play(true);
        } else {
            NGUITools.SetActive(this.Softfoot2Button, true);
        }
        if (NGUITools.GetActive(Softfoot3Button) && Softfoot3Button.GetComponent<TweenAlpha>().alpha < 0.5f) {
            Softfoot3Button.GetComponent<TweenAlpha>().Play(true);
            Softfoot3Label.GetComponent<TweenAlpha>().Play(true);
        } else {
            NGUITools.SetActive(this.Softfoot3Button, true);
        }
        if (NGUITools.GetActive(Softfoot4Button) && Softfoot4Button.GetComponent<TweenAlpha>().alpha < 0.5f) {
            Softfoot4Button.GetComponent<TweenAlpha>().Play(true);
            Softfoot4Label.GetComponent<TweenAlpha>().Play(true);
        } else {
            NGUITools.SetActive(this.Softfoot4Button, true);
        }

        // Only now are the remeasure and finish buttons offered, and the close button is hidden
        // because the measurement sequence is over.
        NGUITools.SetActive(this.remeasSoftfootButton, true);
        NGUITools.SetActive(this.SoftfootFinishedButton, true);
        NGUITools.SetActive(this.ClosePopupButtonRight, false);

        // Stops measuring again. On the path through foot 4, confirmSoftfoot has already done so.
        laserDials.stopSoftfootMeasure();
    }

    System.Collections.IEnumerator fadeInDarkMask2()
    {
        // Flashes the soft-foot mask, which is separate from the settings mask and not counted in
        // stackedPopups: 0.5 s fade-in, then fadeOutDarkMask2 and fadeOutDarkMask3, about 1.1 s in
        // all, ending with the mask inactive.
        float duration = 0.5f;

        NGUITools.SetActive(softfootDarkMask, true);

        TweenAlpha.Begin(softfootDarkMask, duration, 1f);

        yield return new UnityEngine.WaitForSeconds(duration);
        this.StartCoroutine(fadeOutDarkMask2());
    }

    System.Collections.IEnumerator fadeOutDarkMask2()
    {
        // The 0.1 s hold while the mask is fully dark.
        yield return new UnityEngine.WaitForSeconds(0.1f);
        this.StartCoroutine(fadeOutDarkMask3());
    }

    System.Collections.IEnumerator fadeOutDarkMask3()
    {
        float duration = 0.5f;
        // Fades the mask out over 0.5 s and then deactivates it, so it no longer blocks input.
        TweenAlpha.Begin(softfootDarkMask, duration, 0f);

        yield return new UnityEngine.WaitForSeconds(duration);

        NGUITools.SetActive(softfootDarkMask, false);
    }




    public void endSoftfootButtonClicked()
    { 
        try
        {
            // Sets the tween alpha directly, without a tween, so that the overview buttons are
            // fully faded; the next setSoftfootOverview then takes its fade-in branch for each of
            // them.
            this.Softfoot1Button.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot1Label.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot2Button.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot2Label.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot3Button.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot3Label.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot4Button.GetComponent<TweenAlpha>().alpha = 0f;
            this.Softfoot4Label.GetComponent<TweenAlpha>().alpha = 0f;

            NGUITools.SetActive(this.softfootPanel, false);
            NGUITools.SetActive(this.settingsButton, true);

            // The camera's way back to the normal view continues in three chained coroutines.
            this.StartCoroutine(endSoftfootView());
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log("tmk 2 " + e.Message);
        }
    }

    System.Collections.IEnumerator endSoftfootView()
    {
        try
        {
            // Starts the 1.1 s mask flash. The 0.5 s wait below ends as the mask becomes fully
            // dark, so endSoftfootView2's instant moves are hidden.
            this.StartCoroutine(fadeInDarkMask2());
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log("tmk 3 " + e.Message); 
        }
        yield return new UnityEngine.WaitForSeconds(0.5f);
        this.StartCoroutine(endSoftfootView2());
    }

    System.Collections.IEnumerator endSoftfootView2()
    {
        try
        {
            //reset projectionmatrix and worldtocam for current cam
            this.camera.ResetProjectionMatrix();
            this.camera.ResetWorldToCameraMatrix();
            NGUITools.SetActive(this.startMenuPanel, false);

            // Soft Feet        move target cube        move Camera System
            activefoot = 1;
            iTween.MoveTo(
                this.mytarget.gameObject,  
                iTween.Hash("x", 16f, "y", 2f, "z", 0f, "easeType", "easeInOutSine", "time", 0f, "islocal", true));
            iTween.MoveTo(
                this.camera.GetComponentsInChildren<UnityEngine.Camera>()[0].gameObject,
                iTween.Hash("x", 8f, "y", 5f, "z", -30f, "easeType", "easeInOutSine", "time", 0f, "islocal", true));
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log("tmk 4 " + e.Message);
        }

        // Waits out the mask's 0.1 s hold, then hands over to endSoftfootView3 while the mask
        // fades out.
        yield return new UnityEngine.WaitForSeconds(0.1f);
        this.StartCoroutine(endSoftfootView3());
    }

    System.Collections.IEnumerator endSoftfootView3()
    {
        try
        {
            this.camera.ResetProjectionMatrix();
            this.camera.ResetWorldToCameraMatrix();

            // Clearing both values hands Update back to its normal easing toward the active
            // screen's camera position.
            activefoot = 0;
            softfootactive = false;


            // Closes the tilt popup the same way Dismiss12clockPopup does, but without setting
            // twelveClockPopupDismissed.
            if (twelveClockShowing)
            {
                EnableSystemButtons();
                twelveClockShowing = false;
                this.StartCoroutine(fadeOutDarkMask());
                
                if (stackedPopups > 0)
                {
                    stackedPopups--;
                }
                this.twelveClockPopup.GetComponent<TweenAlpha>().Play(false);
            }

            // Glides the target back to the origin over 0.8 s.
            iTween.MoveTo(
                this.mytarget.gameObject,
                iTween.Hash("x", 0f, "y", 0f, "z", 0f, "easeType", "easeInOutSine", "time", 0.8f, "islocal", true));
        }
        catch (System.Exception e)
        {
            UnityEngine.Debug.Log("tmk 5 " + e.Message); 
        }

        // Waits 2.5 s before showing the readouts and the done symbol and switching the model to
        // the Review screen. The dismissed flag is reset so that the next soft-foot session can
        // warn again.
        yield return new UnityEngine.WaitForSeconds(2.5f);
        NGUITools.SetActive(this.SMValues, true);
        if (softfootDone)
        {
            NGUITools.SetActive(this.SoftfootDoneSymbol, true);
        }

        this.model.ActiveScreen = this.model.reviewScreen;
        twelveClockPopupDismissed = false;
    }




    /**
     * Called when the remeasure button is clicked. Activates setSoftfootView method when called.
     */
    public void remeasureSoftfoot()
    {
        // Glides the target back to the origin, clears the stored values, hides the finish and
        // remeasure buttons and fades out the overview buttons. The soft-foot view then restarts
        // from foot 1.
        iTween.MoveTo(
                this.mytarget.gameObject,
                iTween.Hash("x", 0f, "y", 0f, "z", 0f, "easeType", "easeInOutSine", "time", 0.8f, "islocal", true));

        laserDials.resetSoftfootMeasure();

        NGUITools.SetActive(SoftfootFinishedButton, false);
        NGUITools.SetActive(remeasSoftfootButton, false);

        //Resets all buttons
        Softfoot1Button.GetComponent<TweenAlpha>().Play(false);
        Softfoot1Label.GetComponent<TweenAlpha>().Play(false);
        Softfoot2Button.GetComponent<TweenAlpha>().Play(false);
        Softfoot2Label.GetComponent<TweenAlpha>().Play(false);
        Softfoot3Button.GetComponent<TweenAlpha>().Play(false);
        Softfoot3Label.GetComponent<TweenAlpha>().Play(false);
        Softfoot4Button.GetComponent<TweenAlpha>().Play(false);
        Softfoot4Label.GetComponent<TweenAlpha>().Play(false);

        // Refreshes the labels from the values that resetSoftfootMeasure has just cleared, so the
        // overview will not show the old readings.
        Softfoot1Label.text = laserDials.getSoftfoot1String();
        Softfoot2Label.text = laserDials.getSoftfoot2String();
        Softfoot3Label.text = laserDials.getSoftfoot3String();
        Softfoot4Label.text = laserDials.getSoftfoot4String();

        this.StartCoroutine(this.setSoftfootView());
    }


    System.Collections.IEnumerator ZoomFoot(short footnumber)
    {
        float posX, posY, posZ, posTX;
        // Camera position and target x for each foot; any other number gets a wider default view.
        // For foot 2, for example, the camera goes to 35, 5, -25 and the target to x 20.
        switch (footnumber)
        {
            case 1:
                posX = 8;
                posY = 5;
                posZ = -30;
                posTX = 16;
                break;
            case 2:
                posX = 35;
                posY = 5;
                posZ = -25;
                posTX = 20;
                break;
            case 3:
                posX = 50;
                posY = 5;
                posZ = -12;
                posTX = 13;
                break;
            case 4:
                posX = 0;
                posY = 5;
                posZ = 25;
                posTX = 9;
                break;
            default:
                posX = 8;
                posY = 15;
                posZ = -40;
                posTX = 18;
                break;
        }
        // The target always ends at y 2, z 0, moving over 0.8 s, while the camera moves over 1 s.
        // updateSoftfoot's LookAt keeps the view on the target throughout.
        iTween.MoveTo(
                this.mytarget.gameObject,
                iTween.Hash("x", posTX, "y", 2f, "z", 0f, "easeType", "easeInOutSine", "time", 0.8f, "islocal", true));
        // Foot 3 skips the camera move; for that foot updateSoftfoot turns the camera around the
        // target each frame.
        if (footnumber != 3)
        {
            iTween.MoveTo(this.camera.GetComponentsInChildren<UnityEngine.Camera>()[0].gameObject,
            iTween.Hash("x", posX, "y", posY, "z", posZ, "easeType", "easeInOutSine", "time", 1f, "islocal", true));
        }
        // Yields once. The iTween moves run on their own, so the coroutine ends on the next frame.
        yield return 1;
    }

    void updateSoftfoot()
    {
        // Acts only while a foot from 1 to 4 is being measured.
        if (activefoot > 0 && activefoot < 5)
        {
            // Turns the camera toward the target every frame so that it follows the target's
            // iTween move.
            this.transform.LookAt(mytarget);

            if (activefoot == 3)
            {
                // localRotation.y is a quaternion component, not an angle in degrees. Until it
                // reaches 0.98, the camera turns around the target about the world up axis at 70
                // degrees per second in the negative direction.
                if (this.transform.localRotation.y < 0.98f)
                {
                    this.transform.RotateAround(mytarget.position, new UnityEngine.Vector3(0f, 1f, 0f), UnityEngine.Time.deltaTime * -70);
                }
            }

            // Each foot reads its own value string from laserDials.
            switch (activefoot)
            {
                case 1:
                    this.SoftfootLabel.text = laserDials.getSoftfoot1String();
                    break;
                case 2:
                    this.SoftfootLabel.text = laserDials.getSoftfoot2String();
                    break;
                case 3:
                    this.SoftfootLabel.text = laserDials.getSoftfoot3String();
                    break;
                case 4:
                    this.SoftfootLabel.text = laserDials.getSoftfoot4String();
                    break;
                default:
                    break;
            }

            // Fires once, on the frame when the value stops containing "--" after a frame that did
            // contain it, and brings up the guide half a second later.
            if (!this.SoftfootLabel.text.Contains("--") && previousLabel.Contains("--"))
            {
                this.StartCoroutine(ShowSoftGuideRight());
            }
            previousLabel = SoftfootLabel.text;

            // Tilt check, only with inclinometers on. A reading beyond ±3, for example 5, opens
            // the 12 o'clock popup unless it is already up or was closed this session; a return
            // into range, for example 1, closes it.
            if (model.InclinometersOn)
            {
                float mr = laserDials.getMR();
                if ((mr < -3f || mr > 3f) && !twelveClockShowing && !twelveClockPopupDismissed)
                {
                    DisableSystemButtons();
                    twelveClockShowing = true;
                    this.StartCoroutine(fadeInDarkMask());
                    this.twelveClockPopup.GetComponent<TweenAlpha>().Play(true);
                    NGUITools.SetActive(this.twelveClockPopup, true);
                    stackedPopups++;
                }
                else if (mr >= -3f && mr < 3f)
                {
                    // Closes the popup only if it was opened by this check and its GameObject is
                    // still active, and raises EnableSystemButtons again.
                    if (twelveClockShowing && twelveClockPopup.activeSelf)
                    {
                        this.StartCoroutine(fadeOutDarkMask());
                        EnableSystemButtons();
                        twelveClockShowing = false;
                        twelveClockPopup.GetComponent<TweenAlpha>().Play(false);

                        if (stackedPopups > 0)
                        {
                            stackedPopups--;
                        }
                    }
                }
            }
        }
    }

	void Update()
	{
        // Nothing runs until the Model is linked and has an active screen.
        if (this.model == null || this.model.ActiveScreen == null) 
            return;

        // Soft-foot mode replaces the normal camera easing completely.
        if (softfootactive && this.model.ActiveScreen.Id == DisplayScreenId.Softfoot)
        {
            this.updateSoftfoot();
        }
        else
        {
            // Moving between two distance-input screens counts as zooming: the position speed is
            // 7.5 times the default, 1.5 × 7.5 = 11.25, while rotation keeps the default, 3.75.
            bool zooming = this.model.ActiveScreen is DistanceInputScreen && this.model.PreviousScreen is DistanceInputScreen;

            float speed = defaultCameraSpeed;
            float rotationSpeed = defaultRotationSpeed;

            if (zooming)
            {
                speed = defaultCameraSpeed * 7.5f;
                rotationSpeed = defaultRotationSpeed * 1f;
            }

            // Each frame covers a fraction of the remaining distance equal to deltaTime × speed.
            // At 60 fps and speed 1.5 that is 2.5% per frame, so the camera slows as it nears the
            // screen's position.
            this.transform.position = UnityEngine.Vector3.Lerp(this.transform.position,
                                                                    this.model.ActiveScreen.CameraPosition,
                                                                    UnityEngine.Time.deltaTime * speed);

            if (this.model.ActiveScreen.Target != null)
            {
                UnityEngine.Quaternion direction;
                
                if (zooming) 
                {
                    // While zooming, the direction is taken from the destination position rather
                    // than from the current one, so the camera turns straight to its final view
                    // while the position catches up.
                    direction = UnityEngine.Quaternion.LookRotation(this.model.ActiveScreen.Target.transform.position - this.model.ActiveScreen.CameraPosition);
                } 
                else 
                {
                    direction = UnityEngine.Quaternion.LookRotation(this.model.ActiveScreen.Target.transform.position - this.transform.position);
                }

                this.transform.rotation = UnityEngine.Quaternion.Slerp(this.transform.rotation,
                                                                            direction,
                                                                            UnityEngine.Time.deltaTime * rotationSpeed);
            }

            // On the MachineName screen, opens the keyboard once with the current name, copies its
            // text into the model every frame, and moves to the next screen when the keyboard
            // reports done.
            if (this.model.ActiveScreen.Id == DisplayScreenId.MachineName)
            {
                if (!this.isKeyboardOpen)
                {
                    this.keyboard = UnityEngine.TouchScreenKeyboard.Open(this.model.MachineName);
                    this.isKeyboardOpen = true;
                }
                this.model.MachineName = this.keyboard.text;
                if (this.keyboard.done)
                {
                    this.model.MoveToNextScreen();
                }
            }
        }

        // Live S and M values are shown only once laserDials is measuring and has reported its
        // lasers adjusted.
        if (laserDials.measuring && laserAdjusted)
        {
            SValueLabel.text = laserDials.getSYstring();
            MValueLabel.text = laserDials.getMYstring();
        }
        if (adjustingLasersManually)
        {
            UpdateManualLaserAdjustment();
        }
        if (alignmentActive)
        {
            UpdateAlignments();
        }
	}

    public void ModelDidFinishAwake()
    {
        // On the first run, shows the unit-choice panel over the dark mask. The fade starts before
        // the count rises, so fadeInDarkMask sees 0; DeactivateUnitChoiceDialog lowers the count
        // again.
        if (this.model.FirstTimeAppIsRunning)
        {
            this.StartCoroutine(fadeInDarkMask());
            NGUITools.SetActive(this.settingsPanel, true);
            this.UpdateSettingsPanel();
            stackedPopups++;
       
        }
    }

    void SetupCustomProjectionMatrix()
    {
        // MatrixBlender and OffAxisProjection must be on the same GameObject as this camera.
        this.blender = (MatrixBlender)this.GetComponent(typeof(MatrixBlender));

        // Whatever the camera's matrices are at startup become the standard pair that menu screens
        // blend back to.
        this.standardProjectionMatrix = this.camera.projectionMatrix;
        this.standardWorldToCameraMatrix = this.camera.worldToCameraMatrix;
        this.offAxisProjection = (OffAxisProjection)this.GetComponent(typeof(OffAxisProjection));
    }
    public void RefreshGUI()
    {
        // Called by the model after input changes. Input screens refresh the numpad readout first,
        // then each screen id repaints its own widgets.
        if (this.model.ActiveScreen is InputScreen)
        {
            UpdateNumpad();
        }

        switch (this.model.ActiveScreen.Id)
        {
            case DisplayScreenId.Review:
                this.DisplayDistanceMeasurements();
                break;
            case DisplayScreenId.Result:
                this.ActivateResultScreen();
                break;
            case DisplayScreenId.Shims:
                this.ActivateShimsScreen();
                break;
            case DisplayScreenId.Softfoot:
                this.ActivateSoftfootScreen();
                break;
            default:
                break;
        }
    }
    public void ActiveScreenDidChange(DisplayScreen newScreen)
    {
        if (null == newScreen)
        {
            return;
        }
        // Distance-input screens wait in ActivateGUIUponArrival until the camera is close to its
        // new position before any widgets appear.
        if (newScreen is DistanceInputScreen)
        {
            this.StartCoroutine(this.ActivateGUIUponArrival());
        }
        else
        {
            // Menu screens get the menu widgets, and still pass through the switch below, where
            // they fall to ActivateGUI.
            if (newScreen is MenuScreen) {
                this.ActivateMenuScreenGUI();
            }

            switch (newScreen.Id)
            {
                // Each dial screen turns the ghost shaft to laserDials' next measuring point, and
                // ActivateGUI runs when that 3 s rotation ends.
                case DisplayScreenId.Dials9oclock:
                    StartCoroutine(RotateGhostToPosition(laserDials.getNextMeasPoint()));
                    break;
                case DisplayScreenId.Dials12oclock:
                    StartCoroutine(RotateGhostToPosition(laserDials.getNextMeasPoint()));
                    break;
                case DisplayScreenId.Dials3oclock:
                    StartCoroutine(RotateGhostToPosition(laserDials.getNextMeasPoint()));
                    break;
                case DisplayScreenId.Result:
                    // Result, Shims and Alignment use their own set-up methods instead of
                    // ActivateGUI.
                    NGUITools.SetActive(rotatingGhost, false);
                    ActivateResultScreen();
                    break;
                case DisplayScreenId.Shims:
                    ActivateShimsScreen();
                    break;
                case DisplayScreenId.Alignment:
                    ActivateAlignmentScreen();
                    break;
                default:
                    ActivateGUI();
                    break;
            }
        }
    }

    public void ActiveScreenWillChange(DisplayScreen oldScreen)
    {
        if (null == oldScreen)
        {
            return;
        }
        // Leaving the MachineName screen clears the flag so that the next visit opens a fresh
        // keyboard.
        if (oldScreen.Id == DisplayScreenId.MachineName)
        {
            this.isKeyboardOpen = false;
        }
        this.DeactivateGUI(oldScreen);
    }
    void ActivateGUI()
    {
        DisplayScreen activeScreen = this.model.ActiveScreen;

        // Input screens show the numpad before the per-screen widgets.
        if (activeScreen is InputScreen)
        {
            ActivateNumpad();
        }

        switch (activeScreen.Id)
        {
            case DisplayScreenId.Review:
                NGUITools.SetActive(this.tdUnits, true);
                if (softfootDone) 
                {
                    NGUITools.SetActive(this.SoftfootDoneSymbol, true);
                }
                break;
            case DisplayScreenId.S2M:
                NGUITools.SetActive(this.tdUnits, true);
                adjustingLasersManually = false;
                NGUITools.SetActive(this.arrowBackground, true);
                NGUITools.SetActive(this.S2MArrow, true);
                
                break;
            case DisplayScreenId.C2M:
                adjustingLasersManually = false;
                // Entering C2M hands the S2M distance, formatted as a number, to laserDials and
                // starts the laser adjustment. OnLaserAdjusted starts the sensor loop once the
                // lasers report adjusted.
                laserDials.s2m = this.model.formatDistanceNumerical(this.model.distanceS2MScreen.DistanceMm);
                laserDials.startLaserAdjustment();
                NGUITools.SetActive(this.C2MArrow, true);

                break;
            case DisplayScreenId.M2F:
                adjustingLasersManually = false;
                NGUITools.SetActive(this.M2FArrow, true);
                break;
            case DisplayScreenId.F2F:
                adjustingLasersManually = false;
                NGUITools.SetActive(this.F2FArrow, true);
                break;
            case DisplayScreenId.MachineName:
                NGUITools.SetActive(this.settingsButton, true);
                alignmentActive = false;
                adjustingLasersManually = false;
                NGUITools.SetActive(this.SMValues, true);
                // Reaching MachineName means the remaining three distances are entered, so they
                // are handed to laserDials here.
                laserDials.c2m = this.model.formatDistanceNumerical(this.model.distanceC2MScreen.DistanceMm);
                laserDials.m2f = this.model.formatDistanceNumerical(this.model.distanceM2FScreen.DistanceMm);
                laserDials.f2f = this.model.formatDistanceNumerical(this.model.distanceF2FScreen.DistanceMm);
                break;
            case DisplayScreenId.Dials9oclock:
                // On the dial screens, tdUnits is shown only with inclinometers on.
                NGUITools.SetActive(this.tdUnits, model.InclinometersOn);

                // On screens with an aspect ratio up to 1.5 both logos are hidden; wider screens
                // show them.
                if (UnityEngine.Camera.main.aspect <= 1.5f) 
                {
                    NGUITools.SetActive(reviewLogo, false);
                    NGUITools.SetActive(sampleLogo, false);
                } 
                else 
                {
                    NGUITools.SetActive(reviewLogo, true);
                    NGUITools.SetActive(sampleLogo, true);
                }
                NGUITools.SetActive(this.samplePanel, true);
                // The three dial screens switch on the per-frame rotation arrows and sample-button
                // logic.
                adjustingLasersManually = true;
                break;
            case DisplayScreenId.Dials12oclock:
                NGUITools.SetActive(this.tdUnits, model.InclinometersOn);
                adjustingLasersManually = true;
                break;
            case DisplayScreenId.Dials3oclock:
                NGUITools.SetActive(this.tdUnits, model.InclinometersOn);
                adjustingLasersManually = true;
                break;
            case DisplayScreenId.Result:
                NGUITools.SetActive(this.tdUnits, true);
                adjustingLasersManually = false;
                break;
            case DisplayScreenId.Shims:
                adjustingLasersManually = false;
                break;
            default:
                break;
        }
    }
    public void DeactivateGUI(DisplayScreen screen)
    {
        // Input screens hide the numpad and menu screens hide the menu widgets before the
        // per-screen switch runs.
        if (screen is InputScreen)
        {
            this.DeactivateDialInputScreen();
        }
        if (screen is MenuScreen)
        {
            DeactivateMenuScreenGUI();
        }

        switch (screen.Id)
        {
            case DisplayScreenId.Start:
                NGUITools.SetActive(this.settingsButton, false);
                break;
            case DisplayScreenId.S2M:
                NGUITools.SetActive(this.S2MArrow, false);
                break;
            case DisplayScreenId.C2M:
                NGUITools.SetActive(this.C2MArrow, false);
                break;
            case DisplayScreenId.M2F:
                NGUITools.SetActive(this.M2FArrow, false);
                break;
            // F2F is the last distance screen, so the shared number display, arrow background and
            // checkmark are hidden only when it is left.
            case DisplayScreenId.F2F:
                NGUITools.SetActive(this.F2FArrow, false);
                NGUITools.SetActive(this.numberDisplay, false);
                NGUITools.SetActive(this.arrowBackground, false);
                NGUITools.SetActive(this.checkmarkButton, false);
                break;
            case DisplayScreenId.Dials9oclock:
                break;
            case DisplayScreenId.Dials12oclock:
                break;
            // The sample panel and manual adjustment stay up from 9 through 12 o'clock and are
            // switched off only when the 3 o'clock screen is left.
            case DisplayScreenId.Dials3oclock:
                adjustingLasersManually = false;
                NGUITools.SetActive(samplePanel, false);
                break;
            case DisplayScreenId.Result:
                NGUITools.SetActive(this.angleVertical, false);
                NGUITools.SetActive(this.offsetVertical, false);
                NGUITools.SetActive(this.angleHorizontal, false);
                NGUITools.SetActive(this.offsetHorizontal, false);
                NGUITools.SetActive(this.angleVerticalIcon, false);
                NGUITools.SetActive(this.offsetVerticalIcon, false);
                NGUITools.SetActive(this.angleHorizontalIcon, false);
                NGUITools.SetActive(this.offsetHorizontalIcon, false);
                NGUITools.SetActive(this.resultPanel, false);
                NGUITools.SetActive(whiteShimsButton, false);
                NGUITools.SetActive(yellowShimsButton, false);
                break;
            case DisplayScreenId.Shims:
                // The shims arrows can be null after an arrow code of 0, hence the checks.
                if (shimsArrowFront != null)
                    NGUITools.SetActive(this.shimsArrowFront, false);
                if (shimsArrowRear != null)
                    NGUITools.SetActive(this.shimsArrowRear, false);
                NGUITools.SetActive(this.shimsCheckmarkCenter, false);
                NGUITools.SetActive(this.shimsPanel, false);
                break;
            default:
                break;
        }
    }
    public void DeactivateMenuScreenGUI()
    {
        NGUITools.SetActive(this.yellowTapeMeasure, false);
        NGUITools.SetActive(this.tapeMeasure, false);
        NGUITools.SetActive(this.startDialReadingButton, false);
        NGUITools.SetActive(this.softfootButton, false);
        NGUITools.SetActive(startMenuPanel, false);
        NGUITools.SetActive(checkmarkButton, false);
    }
    void DeactivateDialInputScreen()
    {
        NGUITools.SetActive(this.numberDisplay, false);
        NGUITools.SetActive(this.numpadDialInput, false);
        NGUITools.SetActive(this.checkmarkButton, false);
        NGUITools.SetActive(returnToReviewButton, false);
    }
    void ActivateMenuScreenGUI()
    {
        if (this.model.PreviousScreen is DistanceInputScreen)
        {
            // Coming back from a distance-input screen, the projection and world-to-camera
            // matrices blend back to the standard pair over 1.4 s, undoing the off-axis projection
            // used during distance input.
            float duration = 1.4f;
            this.blender.BlendToMatrix(this.standardProjectionMatrix, duration);
            this.blender.BlendToWorldToCameraMatrix(this.standardWorldToCameraMatrix, duration);
        }

        // Start and Review both redraw the measured distances; MachineName needs nothing here.
        switch (this.model.ActiveScreen.Id)
        {
            case DisplayScreenId.Start:
                this.DisplayDistanceMeasurements();
                break;
            case DisplayScreenId.MachineName:
                break;
            case DisplayScreenId.Review:
                this.DisplayDistanceMeasurements();
                break;
            default:
                break;
        }
    }

    void DisplayDistanceMeasurements()
    {
        EvnelioBluetooth.Debugprint("sam DisplayDistanceMeasurements()");
        NGUITools.SetActive(this.startMenuPanel, true);

        // Each label shows the model's formatted text for one distance screen.
        this.S2MLabel.text = this.model.measuredDistanceDisplay(this.model.distanceS2MScreen);
        this.C2MLabel.text = this.model.measuredDistanceDisplay(this.model.distanceC2MScreen);
        this.M2FLabel.text = this.model.measuredDistanceDisplay(this.model.distanceM2FScreen);
        this.F2FLabel.text = this.model.measuredDistanceDisplay(this.model.distanceF2FScreen);

        // Imperial labels are drawn at 80%, metric labels at full size.
        if (model.DisplayLenghtUnit == LengthUnit.IMPERIAL)
        {
            S2MLabel.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 0.8f);
            C2MLabel.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 0.8f);
            M2FLabel.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 0.8f);
            F2FLabel.transform.localScale = new UnityEngine.Vector3(0.8f, 0.8f, 0.8f);
        }
        else
        {
            S2MLabel.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
            C2MLabel.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
            M2FLabel.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
            F2FLabel.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
        }

        // Start shows only the yellow tape button. Review shows the logos according to aspect
        // ratio, plus the tape, dial-reading and soft-foot buttons.
        switch (this.model.ActiveScreen.Id)
        {
            case DisplayScreenId.Start:
                NGUITools.SetActive(this.yellowTapeMeasure, true);
                break;
            case DisplayScreenId.Review:
                if (UnityEngine.Camera.main.aspect <= 1.5f) 
                {
                    NGUITools.SetActive(reviewLogo, false);
                    NGUITools.SetActive(sampleLogo, false);
                } 
                else 
                {
                    NGUITools.SetActive(reviewLogo, true);
                    NGUITools.SetActive(sampleLogo, true);
                }
                NGUITools.SetActive(this.tapeMeasure, true);
                NGUITools.SetActive(this.startDialReadingButton, true);
                NGUITools.SetActive(this.softfootButton, true);
                break;
            case DisplayScreenId.Softfoot:
                NGUITools.SetActive(startMenuPanel, false);
                break;
            default:
                break;
        }
    }

    System.Collections.IEnumerator ActivateGUIUponArrival()
    {
        // Waits until the camera has 5% or less of the way left. For example, with screens 100
        // units apart and the camera 4 units from its goal, the ratio is 0.04 and the loop ends.
        while (this.getProximityRatio() > 0.05f)
            yield return 1;

        // On S2M, blends to the off-axis projection for that screen's camera position over 0.8 s
        // and waits for the blend to finish.
        if (this.model.ActiveScreen.Id == DisplayScreenId.S2M)
        {
            float panDuration = .8f;
            this.blender.BlendToMatrix(this.offAxisProjection.GetCameraProjectionMatrix(this.model.distanceS2MScreen.CameraPosition), panDuration);

            yield return new UnityEngine.WaitForSeconds(panDuration);
        }

        // A second, tighter wait, down to 1.8% of the way, before the widgets appear.
        while (this.getProximityRatio() > 0.018f)
            yield return 1;

        this.ActivateGUI();
    }

    void UpdateNumpad()
    {
        // The readout shows the model's current entry, and the OK button appears only when the
        // model allows it.
        this.numberDisplayLabel.text = this.model.getDistanceString();
        NGUITools.SetActive(this.checkmarkButton, this.model.shouldDisplayNumpadOKButton());
    }
    void ActivateNumpad()
    {
        DisplayScreen activeScreen = this.model.ActiveScreen;
        if (activeScreen is InputScreen)
        {

            NGUITools.SetActive(this.numberDisplay, true);
            NGUITools.SetActive(this.numpadDialInput, true);

            InputScreen inputScreen = (InputScreen)activeScreen;
            // The sign button is blocked on S2M, the only id for which
            // ShouldDisablePositiveNegativeButton returns true.
            NGUITools.SetActive(this.numpadPosNegDisabled, this.ShouldDisablePositiveNegativeButton(inputScreen));

            // Sets the screen's willClearEntryIfNumpadButtonIsPressed flag each time the numpad is
            // shown.
            inputScreen.willClearEntryIfNumpadButtonIsPressed = true;
        }

        this.UpdateNumpad();
    }


    System.Collections.IEnumerator RotateGhostToPosition(int targetPosition)
    {
        if (!this.rotatingGhost.activeSelf)
        {
            NGUITools.SetActive(this.rotatingGhost, true);
        }

        // Over 3 s, each frame turns the ghost from its current rotation toward the target x angle
        // by (elapsed / 30), so the step grows from 0 to 0.1. At 1.5 s the step is 0.05 of the
        // remaining angle.
        float startTime = UnityEngine.Time.time;
        float overTime = 3f;

        while (UnityEngine.Time.time < startTime + overTime)
        {
            this.rotatingGhost.transform.rotation = UnityEngine.Quaternion.Lerp(rotatingGhost.transform.rotation, UnityEngine.Quaternion.Euler(targetPosition, 0, 0), (UnityEngine.Time.time - startTime) / (overTime * 10));
            // Without inclinometers the shaft follows the ghost's motion. With them,
            // UpdateManualLaserAdjustment drives the shaft from the sensor reading instead.
            if (!model.InclinometersOn)
            {
                this.rotatingShaft.transform.rotation = UnityEngine.Quaternion.Lerp(rotatingGhost.transform.rotation, UnityEngine.Quaternion.Euler(targetPosition, 0, 0), (UnityEngine.Time.time - startTime) / (overTime * 10));
            }
                
            yield return null;
        }

        // The dial screen's widgets appear only after the 3 s rotation.
        this.ActivateGUI();
    }

    void UpdateManualLaserAdjustment()
    {
        // Sensor rotation reading, compared with windows around -90, 0 and 90, the same values
        // getNextMeasPoint returns.
        float offset = laserDials.getMR();
       
        if (model.InclinometersOn)
        {
            // With inclinometers, the shaft eases toward the sensor angle by a fraction of
            // deltaTime per frame.
            this.rotatingShaft.transform.rotation = UnityEngine.Quaternion.Lerp(rotatingShaft.transform.rotation, UnityEngine.Quaternion.Euler(offset, 0, 0), UnityEngine.Time.deltaTime);
            EvnelioBluetooth.Debugprint("rot=" + offset + " laserhit=" + laserHit + " samplingpoint=" + laserDials.getNextMeasPoint());
        }

        switch (laserDials.getNextMeasPoint())
        {
            case -90: // 9oclock
                EvnelioBluetooth.Debugprint("Button9=" + NGUITools.GetActive(SampleButton9));
                NGUITools.SetActive(this.cw3, false);
                NGUITools.SetActive(this.ccw3, false);
                NGUITools.SetActive(this.cw12, false);
                NGUITools.SetActive(this.ccw12, false);
                // 9 o'clock accepts -93 to -87. Without inclinometers the angle is not checked at
                // all. The button is enabled only when both lasers hit, there is no laser overflow
                // and no sampling is running; once the button is shown, later frames take the else
                // branch, which hides it only when the angle leaves the window or the lasers
                // overflow.
                if (!model.InclinometersOn || (offset <= -87f && offset >= -93f && !NGUITools.GetActive(this.SampleButton9)))
                {
                    NGUITools.SetActive(this.ccw9, false);
                    NGUITools.SetActive(this.cw9, false);
                    if (laserHit && !laserDials.checkLaserOverflow() && laserDials.sampling == 0)
                    {
                        this.EnableSampleButton();
                    }
                }
                else
                {
                    // Outside the window the arrows show which way to turn: above -87, for example
                    // -80, shows ccw9, and below -93 shows cw9. The sample button is hidden in
                    // both cases.
                    if (offset > -87f || offset < -93f || laserDials.checkLaserOverflow())
                    {
                        if (offset > -87f)
                        {
                            NGUITools.SetActive(this.ccw9, true);
                            NGUITools.SetActive(this.cw9, false);
                        }
                        if (offset < -93f)
                        {
                            NGUITools.SetActive(this.cw9, true);
                            NGUITools.SetActive(this.ccw9, false);
                        }
                        this.DisableSampleButton();
                    } 
                }
                break;
            case 0: // 12oclock
                EvnelioBluetooth.Debugprint("Button12=" + NGUITools.GetActive(this.SampleButton12));
                NGUITools.SetActive(this.cw9, false);
                NGUITools.SetActive(this.ccw9, false);
                NGUITools.SetActive(this.cw3, false);
                NGUITools.SetActive(this.ccw3, false);
                // 12 o'clock accepts ±3 and also anything beyond ±177, so 179 and -178 both count
                // as in position.
                if (!model.InclinometersOn || (((offset >= -3f && offset <= 3f) || (offset >= 177f || offset <= -177f)) && !NGUITools.GetActive(this.SampleButton12)))
                {
                    NGUITools.SetActive(this.cw12, false);
                    NGUITools.SetActive(this.ccw12, false);
                    if (laserHit && !laserDials.checkLaserOverflow() && laserDials.sampling == 0)
                    {
                        this.EnableSampleButton();
                    }
                }
                else
                {
                    // From -177 to -3 shows cw12, and from 3 to 177 shows ccw12, hiding the sample
                    // button.
                    if ((offset < -3f && offset > -177f) || (offset > 3f && offset < 177f || laserDials.checkLaserOverflow()))
                    {
                        if (offset < -3f && offset > -177f)
                        {
                            NGUITools.SetActive(this.cw12, true);
                            NGUITools.SetActive(this.ccw12, false);
                        }
                        if (offset > 3f && offset < 177f)
                        {
                            NGUITools.SetActive(this.ccw12, true);
                            NGUITools.SetActive(this.cw12, false);
                        }
                        this.DisableSampleButton();
                    }
                }
                break;
            case 90: // 3oclock
                EvnelioBluetooth.Debugprint("Button3=" + NGUITools.GetActive(this.SampleButton3));
                NGUITools.SetActive(this.cw9, false);
                NGUITools.SetActive(this.ccw9, false);
                NGUITools.SetActive(this.cw12, false);
                NGUITools.SetActive(this.ccw12, false);
                // 3 o'clock accepts 87 to 93. Below 87, for example 80, shows cw3, and above 93
                // shows ccw3.
                if (!model.InclinometersOn || (offset >= 87f && offset <= 93f && !NGUITools.GetActive(this.SampleButton3)))
                {
                    NGUITools.SetActive(this.cw3, false);
                    NGUITools.SetActive(this.ccw3, false);
                    if (laserHit && !this.laserDials.checkLaserOverflow() && laserDials.sampling == 0)
                    {
                        this.EnableSampleButton();
                    }
                }
                else
                {
                    if (offset < 87f || offset > 93f || laserDials.checkLaserOverflow())
                    {
                        if (offset < 87f)
                        {
                            NGUITools.SetActive(this.cw3, true);
                            NGUITools.SetActive(this.ccw3, false);
                        }
                        if (offset > 93f)
                        {
                            NGUITools.SetActive(this.ccw3, true);
                            NGUITools.SetActive(this.cw3, false);
                        }
                        this.DisableSampleButton();
                    }
                }
                break;
            default:
                break;
        }
    }

    void ActivateSoftfootScreen()
    {
        // Refreshes the four overview labels from laserDials' current soft-foot values.
        Softfoot1Label.text = laserDials.getSoftfoot1String();
        Softfoot2Label.text = laserDials.getSoftfoot2String();
        Softfoot3Label.text = laserDials.getSoftfoot3String();
        Softfoot4Label.text = laserDials.getSoftfoot4String();
    }

    void ActivateResultScreen()
    {
        // stop measuring
        this.laserDials.stopSensorLoop();

        // Live readouts and traffic lights are hidden while the results are shown.
        NGUITools.SetActive(this.SMValues, false);
        NGUITools.SetActive(this.stopSigns, false);
        NGUITools.SetActive(this.resultPanel, true);

        // Hides the tiles chosen by the previous call. TrySetActive skips the null fields left
        // before the first call.
        TrySetActive(angleVertical, false);
        TrySetActive(angleVerticalIcon, false);
        TrySetActive(offsetVertical, false);
        TrySetActive(offsetVerticalIcon, false);
        TrySetActive(angleHorizontal, false);
        TrySetActive(angleHorizontalIcon, false);
        TrySetActive(offsetHorizontal, false);
        TrySetActive(offsetHorizontalIcon, false);

        // Tolerance code: 1 means green, 2 yellow and 3 red, and the sign picks the positive or
        // negative icon; green tiles use green icons, the others white. Any other code leaves the
        // tile chosen by the last call in place.
        switch (laserDials.getVertAngTol())
        {
            case -1:
                angleVertical = angleVerticalGreen;
                angleVerticalIcon = angleVerticalGreenNegative;
                break;
            case 1:
                angleVertical = angleVerticalGreen;
                angleVerticalIcon = angleVerticalGreenPositive;
                break;
            case -2:
                angleVertical = angleVerticalYellow;
                angleVerticalIcon = angleVerticalWhiteNegative;
                break;
            case 2:
                angleVertical = angleVerticalYellow;
                angleVerticalIcon = angleVerticalWhitePositive;
                break;
            case -3:
                angleVertical = angleVerticalRed;
                angleVerticalIcon = angleVerticalWhiteNegative;
                break;
            case 3:
                angleVertical = angleVerticalRed;
                angleVerticalIcon = angleVerticalWhitePositive;
                break;
            default:
                break;
        }

        NGUITools.SetActive(angleVertical, true);
        NGUITools.SetActive(angleVerticalIcon, true);

        switch (laserDials.getVertOffsTol())
        {
            case -1:
                offsetVertical = offsetVerticalGreen;
                offsetVerticalIcon = offsetVerticalGreenNegative;
                break;
            case 1:
                offsetVertical = offsetVerticalGreen;
                offsetVerticalIcon = offsetVerticalGreenPositive;
                break;
            case -2:
                offsetVertical = offsetVerticalYellow;
                offsetVerticalIcon = offsetVerticalWhiteNegative;
                break;
            case 2:
                offsetVertical = offsetVerticalYellow;
                offsetVerticalIcon = offsetVerticalWhitePositive;
                break;
            case -3:
                offsetVertical = offsetVerticalRed;
                offsetVerticalIcon = offsetVerticalWhiteNegative;
                break;
            case 3:
                offsetVertical = offsetVerticalRed;
                offsetVerticalIcon = offsetVerticalWhitePositive;
                break;
            default:
                break;
        }

        NGUITools.SetActive(offsetVertical, true);
        NGUITools.SetActive(offsetVerticalIcon, true);

        // The vertical checkmark appears only when both vertical tiles ended up green. Because the
        // earlier tiles were hidden above, the active state reflects this call alone.
        bool verticalCheck = (NGUITools.GetActive(angleVerticalGreen) && NGUITools.GetActive(offsetVerticalGreen));
        NGUITools.SetActive(verticalCheckmark, verticalCheck);

        switch (laserDials.getHoriAngTol())
        {
            case -1:
                angleHorizontal = angleHorizontalGreen;
                angleHorizontalIcon = angleHorizontalGreenNegative;
                break;
            case 1:
                angleHorizontal = angleHorizontalGreen;
                angleHorizontalIcon = angleHorizontalGreenPositive;
                break;
            case -2:
                angleHorizontal = angleHorizontalYellow;
                angleHorizontalIcon = angleHorizontalWhiteNegative;
                break;
            case 2:
                angleHorizontal = angleHorizontalYellow;
                angleHorizontalIcon = angleHorizontalWhitePositive;
                break;
            case -3:
                angleHorizontal = angleHorizontalRed;
                angleHorizontalIcon = angleHorizontalWhiteNegative;
                break;
            case 3:
                angleHorizontal = angleHorizontalRed;
                angleHorizontalIcon = angleHorizontalWhitePositive;
                break;
            default:
                break;
        }

        NGUITools.SetActive(angleHorizontal, true);
        NGUITools.SetActive(angleHorizontalIcon, true);

        switch (laserDials.getHoriOffsTol())
        {
            case -1:
                offsetHorizontal = offsetHorizontalGreen;
                offsetHorizontalIcon = offsetHorizontalGreenNegative;
                break;
            case 1:
                offsetHorizontal = offsetHorizontalGreen;
                offsetHorizontalIcon = offsetHorizontalGreenPositive;
                break;
            case -2:
                offsetHorizontal = offsetHorizontalYellow;
                offsetHorizontalIcon = offsetHorizontalWhiteNegative;
                break;
            case 2:
                offsetHorizontal = offsetHorizontalYellow;
                offsetHorizontalIcon = offsetHorizontalWhitePositive;
                break;
            case -3:
                offsetHorizontal = offsetHorizontalRed;
                offsetHorizontalIcon = offsetHorizontalWhiteNegative;
                break;
            case 3:
                offsetHorizontal = offsetHorizontalRed;
                offsetHorizontalIcon = offsetHorizontalWhitePositive;
                break;
            default:
                break;
        }

        NGUITools.SetActive(offsetHorizontal, true);
        NGUITools.SetActive(offsetHorizontalIcon, true);

        bool horizontalCheck = (NGUITools.GetActive(angleHorizontalGreen) && NGUITools.GetActive(offsetHorizontalGreen));
        NGUITools.SetActive(horizontalCheckmark, horizontalCheck);

        // With both checkmarks the white shims button is shown, otherwise the yellow one.
        bool shimsFree = (verticalCheck && horizontalCheck);

        NGUITools.SetActive(whiteShimsButton, shimsFree);
        NGUITools.SetActive(yellowShimsButton, !shimsFree);

        // On screens with an aspect ratio up to 1.5 the four error boxes are drawn at 75%.
        if (UnityEngine.Camera.main.aspect <= 1.5f) 
        {
            angleHorizontalError.transform.localScale = new UnityEngine.Vector3(0.75f, 0.75f, 1f);
            angleVerticalError.transform.localScale = new UnityEngine.Vector3(0.75f, 0.75f, 1f);
            offsetHorizontalError.transform.localScale = new UnityEngine.Vector3(0.75f, 0.75f, 1f);
            offsetVerticalError.transform.localScale = new UnityEngine.Vector3(0.75f, 0.75f, 1f);
        }
        DisplayResults();
    }

    void DisplayResults()
    {
        // Both angle units use laserDials' perdist text.
        horizontalAngleDivision.text = laserDials.perdist;
        verticalAngleDivision.text = laserDials.perdist;

        // Each value goes through PreventResultboxOverflow, so over-long numbers show as "---".
        frontVerticalLabel.text = PreventResultboxOverflow(laserDials.getFoot1Vert());
        rearVerticalLabel.text = PreventResultboxOverflow(laserDials.getFoot2Vert());
        frontHorizontalLabel.text = PreventResultboxOverflow(laserDials.getFoot1Hori());
        rearHorizontalLabel.text = PreventResultboxOverflow(laserDials.getFoot2Hori());
        angleHorizontalLabel.text = PreventResultboxOverflow(laserDials.getHoriAngResult());
        angleVerticalLabel.text = PreventResultboxOverflow(laserDials.getVertAngResult());
        offsetHorizontalLabel.text = PreventResultboxOverflow(laserDials.getHoriOffsResult());
        offsetVerticalLabel.text = PreventResultboxOverflow(laserDials.getVertOffsResult());

        if (model.Autosave == true)
        {
            // With autosave on, the screenshot is taken 1 s after this call; otherwise the
            // filename label is cleared.
            this.StartCoroutine(this.DelayedScreenshot(1f));
        }
        else
        {
            filenameLabel.text = null;
        }
    }

    /*****
	 *BUTTONS
	 *****/

	public void StartMeasurementOnClick ()
	{
        // Needs a sensor connection, otherwise the Bluetooth error popup is shown; it also needs
        // both lasers to hit, otherwise the no-hit popup is shown.
        if (laserDials.sensorsConnected())
        {
            NGUITools.SetActive(SoftfootDoneSymbol, false);
            if (!laserDials.getLaserHitS() || !laserDials.getLaserHitM())
            {
                ShowNoHitPopup();
            }
            else
            {
                // Clears the custom camera matrices, starts the model's measurement, stops the
                // sensor loop, and hides the traffic lights and readouts at once rather than after
                // 2 s.
                this.camera.ResetProjectionMatrix();
                this.camera.ResetWorldToCameraMatrix();

                this.model.StartMeasurement();

                this.laserDials.stopSensorLoop();

                DismissTrafficLightsNow();
                NGUITools.SetActive(this.SMValues, false);
            }
        }
        else
        {
            ShowBluetoothErrorPopup();
        }
	}

    // sets arrows to correct image
    void ActivateShimsScreen()
    {
        NGUITools.SetActive(this.shimsPanel, true);

        // The centre checkmark appears when both arrow codes are ±1, the small arrows.
        bool checkmark = (UnityEngine.Mathf.Abs(laserDials.getShimArrow1()) == 1 && UnityEngine.Mathf.Abs(laserDials.getShimArrow2()) == 1);
        NGUITools.SetActive(this.shimsCheckmarkCenter, checkmark);

        // Hides the arrows chosen by the last call before new ones are picked.
        if (this.shimsArrowFront != null)
        {
            NGUITools.SetActive(this.shimsArrowFront, false);
        }
        if (this.shimsArrowRear != null)
        {
            NGUITools.SetActive(this.shimsArrowRear, false);
        }

       
        // Front and rear shim amounts come from laserDials as text.
        shimsFrontLabel.text = laserDials.getShim1();
        shimsRearLabel.text = laserDials.getShim2();

        // Arrow code: 0 means no arrow (the field becomes null), ±1 a small add or remove arrow,
        // and ±2 a large one. With a front code of 2 and a rear code of -1, the front shows a
        // large add arrow and the rear a small remove arrow, and there is no checkmark.
        switch (laserDials.getShimArrow1())
        {
            case 0:
                NGUITools.SetActive(this.shimsArrowFront, false);
                this.shimsArrowFront = null;
                break;
            case 1:
                this.shimsArrowFront = shimsArrowFrontAddSmall;
                break;
            case -1:
                this.shimsArrowFront = shimsArrowFrontRemoveSmall;
                break;
            case 2:
                this.shimsArrowFront = shimsArrowFrontAdd;
                break;
            case -2:
                this.shimsArrowFront = shimsArrowFrontRemove;
                break;
            default:
                break;
        }

        switch (laserDials.getShimArrow2())
        {
            case 0:
                NGUITools.SetActive(this.shimsArrowRear, false);
                this.shimsArrowRear = null;
                break;
            case 1:
                this.shimsArrowRear = shimsArrowRearAddSmall;
                break;
            case -1:
                this.shimsArrowRear = shimsArrowRearRemoveSmall;
                break;
            case 2:
                this.shimsArrowRear = shimsArrowRearAdd;
                break;
            case -2:
                this.shimsArrowRear = shimsArrowRearRemove;
                break;
            default:
                break;
        }

        NGUITools.SetActive(this.shimsArrowFront, true);
        NGUITools.SetActive(this.shimsArrowRear, true);
    }


    void ActivateAlignmentScreen()
    {
        // The alignment panel's values are refreshed each frame by UpdateAlignments while
        // alignmentActive is set, and the sensor loop is started so that they are live.
        NGUITools.SetActive(this.alignmentPanel, true);
        alignmentActive = true;

        this.laserDials.startSensorLoop();
    }

    // sets icons and values, updates disp.
    void UpdateAlignments()
    {
        // Each alignment getter is passed whether inclinometers are off.
        horiAlignAngleLabel.text = laserDials.getHoriAlignAngle(!model.InclinometersOn);
        horiAlignOffsetLabel.text = laserDials.getHoriAlignOffset(!model.InclinometersOn);
        horiAlignDivision.text = laserDials.perdist;
        leftHoriLabel.text = laserDials.getHoriAlignF1(!model.InclinometersOn);
        rightHoriLabel.text = laserDials.getHoriAlignF2(!model.InclinometersOn);

        // Hides last frame's angle tile, chooses the new one using the same 1, 2, 3 colour and
        // sign scheme as the result screen, and shows it.
        if (alignAngleBackground != null)
        {
            NGUITools.SetActive(alignAngleBackground, false);
        }
        if (alignAngleIcon != null)
        {
            NGUITools.SetActive(alignAngleIcon, false);
        }

        switch (laserDials.getHoriAngTolAlign())
        {
            case 1:
                alignAngleBackground = alignAngleBackgroundGreen;
                alignAngleIcon = alignAngleGreenPositive;
                break;
            case -1:
                alignAngleBackground = alignAngleBackgroundGreen;
                alignAngleIcon = alignAngleGreenNegative;
                break;
            case 2:
                alignAngleBackground = alignAngleBackgroundYellow;
                alignAngleIcon = alignAngleWhitePositive;
                break;
            case -2:
                alignAngleBackground = alignAngleBackgroundYellow;
                alignAngleIcon = alignAngleWhiteNegative;
                break;
            case 3:
                alignAngleBackground = alignAngleBackgroundRed;
                alignAngleIcon = alignAngleWhitePositive;
                break;
            case -3:
                alignAngleBackground = alignAngleBackgroundRed;
                alignAngleIcon = alignAngleWhiteNegative;
                break;
            default:
                break;
        }
        NGUITools.SetActive(alignAngleBackground, true);
        NGUITools.SetActive(alignAngleIcon, true);


        if (horiOffsetBackground != null)
        {
            NGUITools.SetActive(horiOffsetBackground, false);
        }
        if (horiOffsetIcon != null)
        {
            NGUITools.SetActive(horiOffsetIcon, false);
        }
        switch (laserDials.getHoriOffsTolAlign())
        {
            case 1:
                horiOffsetBackground = horiOffsetBackgroudGreen;
                horiOffsetIcon = horiOffsetGreenPositive;
                break;
            case -1:
                horiOffsetBackground = horiOffsetBackgroudGreen;
                horiOffsetIcon = horiOffsetGreenNegative;
                break;
            case 2:
                horiOffsetBackground = horiOffsetBackgroudYellow;
                horiOffsetIcon = horiOffsetWhitePositive;
                break;
            case -2:
                horiOffsetBackground = horiOffsetBackgroudYellow;
                horiOffsetIcon = horiOffsetWhiteNegative;
                break;
            case 3:
                horiOffsetBackground = horiOffsetBackgroudRed;
                horiOffsetIcon = horiOffsetWhitePositive;
                break;
            case -3:
                horiOffsetBackground = horiOffsetBackgroudRed;
                horiOffsetIcon = horiOffsetWhiteNegative;
                break;
            default:
                break;
        }
        NGUITools.SetActive(horiOffsetBackground, true);
        NGUITools.SetActive(horiOffsetIcon, true);


        if (alignLeftArrow != null)
        {
            NGUITools.SetActive(alignLeftArrow, false);
        }
        // A positive code points the left arrow up and a negative one down, and the size grows
        // with the magnitude: 1 small, 2 mid, 3 big. The right arrow below works the same way.
        switch (laserDials.getAlignArrow1(!model.InclinometersOn))
        {
            case 1:
                alignLeftArrow = leftUpSmall;
                NGUITools.SetActive(alignLeftArrow, true);
                break;
            case -1:
                alignLeftArrow = leftDownSmall;
                NGUITools.SetActive(alignLeftArrow, true);
                break;
            case 2:
                alignLeftArrow = leftUpMid;
                NGUITools.SetActive(alignLeftArrow, true);
                break;
            case -2:
                alignLeftArrow = leftDownMid;
                NGUITools.SetActive(alignLeftArrow, true);
                break;
            case 3:
                alignLeftArrow = leftUpBig;
                NGUITools.SetActive(alignLeftArrow, true);
                break;
            case -3:
                alignLeftArrow = leftDownBig;
                NGUITools.SetActive(alignLeftArrow, true);
                break;
            default:
                break;
        }

        if (alignRightArrow != null)
        {
            NGUITools.SetActive(alignRightArrow, false);
        }
        switch (laserDials.getAlignArrow2(!model.InclinometersOn))
        {
            case 1:
                alignRightArrow = rightUpSmall;
                NGUITools.SetActive(alignRightArrow, true);
                break;
            case -1:
                alignRightArrow = rightDownSmall;
                NGUITools.SetActive(alignRightArrow, true);
                break;
            case 2:
                alignRightArrow = rightUpMid;
                NGUITools.SetActive(alignRightArrow, true);
                break;
            case -2:
                alignRightArrow = rightDownMid;
                NGUITools.SetActive(alignRightArrow, true);
                break;
            case 3:
                alignRightArrow = rightUpBig;
                NGUITools.SetActive(alignRightArrow, true);
                break;
            case -3:
                alignRightArrow = rightDownBig;
                NGUITools.SetActive(alignRightArrow, true);
                break;
            default:
                break;
        }

        // inclino
        if (model.InclinometersOn)
        {
            // Within ±3 degrees the 12 o'clock background replaces the 3 o'clock one; outside that
            // range the 3 o'clock background returns.
            float mr = laserDials.getMR();
            if (mr <= 3f && mr >= -3f && NGUITools.GetActive(this.threeOClockBackground))
            {
                NGUITools.SetActive(this.threeOClockBackground, false);
                NGUITools.SetActive(this.twelveOClockBackground, true);
            }
            else if (!(mr <= 3f && mr >= -3f))
            {
                if (NGUITools.GetActive(this.twelveOClockBackground))
                {
                    NGUITools.SetActive(this.twelveOClockBackground, false);
                    NGUITools.SetActive(this.threeOClockBackground, true);
                }
            }

            // Opens the 3 o'clock popup when the reading lies outside both windows, -3 to 3 and 87
            // to 93. For example, 45 opens it and 90 closes it. Each opening dims the screen and
            // counts one more popup.
            if (((mr < 87f) && (mr > 3f)) || ((mr < -3f) || (mr > 93f)))
            {
                if (!threeClockShowing)
                {
                    DisableSystemButtons();
                    threeClockShowing = true;
                    this.StartCoroutine(fadeInDarkMask());
                    this.threeClockPopup.GetComponent<TweenAlpha>().Play(true);
                    NGUITools.SetActive(this.threeClockPopup, true);
                    stackedPopups++;
                }
            }
            else if ((mr >= -3f) && (mr <= 3f) || ((mr >= 87f) && (mr <= 93f)))
            {
                // Closes only a popup this check opened that is still active.
                if (threeClockShowing && threeClockPopup.activeSelf)
                {
                    EnableSystemButtons();
                    threeClockShowing = false;
                    this.StartCoroutine(fadeOutDarkMask());

                    if (stackedPopups > 0)
                    {
                        stackedPopups--;
                    }
                    this.threeClockPopup.GetComponent<TweenAlpha>().Play(false);
                }
            }
        }
        else
        {
            // Without inclinometers the 3 o'clock background is always the one shown.
            if (NGUITools.GetActive(this.twelveOClockBackground))
            {
                NGUITools.SetActive(this.twelveOClockBackground, false);
                NGUITools.SetActive(this.threeOClockBackground, true);
            }
        }
    }

    System.Collections.IEnumerator DelayedScreenshot(float time)
    {
        // Waits the given number of seconds before capturing the screen.
        yield return new UnityEngine.WaitForSeconds(time);
        this.TakeScreenshot();
    }



    bool ShouldDisablePositiveNegativeButton(InputScreen inputScreen)
    {
        // Only S2M blocks the sign button.
        switch (inputScreen.Id)
        {
            case DisplayScreenId.S2M:
                return true;
            default:
                break;
        }
        return false;
    }

    string PreventResultboxOverflow(string input)
    {
        // A leading minus is not counted. "-123.456" becomes "123.456", 7 characters, which is
        // over 6, so "---" is returned; "-12.345" has 6 characters after the minus and is kept.
        int maxLength = 6;

        string testForOverflow = input;

        if (input.StartsWith("-"))
        {
            testForOverflow = input.Substring(1, input.Length - 1);
        }

        if (testForOverflow.Length > maxLength)
        {
            return "---";
        }
        else
        {
            return input;
        }
    }

    void TakeScreenshot()
    {
        string currentDate = System.DateTime.Now.ToString("yyyyMMdd");
        // The counter is raised before use, so with machine name Pump and a counter of 3 the file
        // is "<yyyyMMdd>_Pump_4.png". The name is also shown in filenameLabel before the save
        // coroutine starts.
        ScreenshotManager.ScreenShotNumber++;
        string filename = currentDate + "_" + model.MachineName + "_" + ScreenshotManager.ScreenShotNumber + ".png";

        filenameLabel.text = filename;

        this.StartCoroutine(ScreenshotManager.Save(filename, Model.ALBUM_NAME));
    }

    double getProximityRatio()
    {
        // Remaining distance divided by the full distance between the previous and active screens'
        // camera positions: 1 at departure, 0 on arrival.
        return (this.transform.position - this.model.ActiveScreen.CameraPosition).magnitude / (this.model.PreviousScreen.CameraPosition - this.model.ActiveScreen.CameraPosition).magnitude;
    }

    void TrySetActive(UnityEngine.GameObject go, bool active)
    {
        // Ignores null, for fields that have not been assigned yet.
        if (go != null)
        {
            NGUITools.SetActive(go, active);
        }
    }

    string PreventShimsOverflow(string input)
    {
        // Unlike PreventResultboxOverflow this counts a leading minus, so "-1.2345", 7 characters,
        // becomes "---".
        int maxLength = 6;

        if (input.Length > maxLength)
        {
            return "---";
        }
        else
        {
            return input;
        }
    }



    void DisableSystemButtons()
    {
        // Disables the UIButton on each navigation and sample button while a blocking popup is up.
        // EnableSystemButtons turns the same set back on.
        settingsButton.GetComponent<UIButton>().isEnabled = false;
        softfootButton.GetComponent<UIButton>().isEnabled = false;
        yellowTapeMeasure.GetComponent<UIButton>().isEnabled = false;
        tapeMeasure.GetComponent<UIButton>().isEnabled = false;
        startDialReadingButton.GetComponent<UIButton>().isEnabled = false;
        yellowAdjustMotorButton.GetComponent<UIButton>().isEnabled = false;
        SampleButton9.GetComponent<UIButton>().isEnabled = false;
        SampleButton12.GetComponent<UIButton>().isEnabled = false;
        SampleButton3.GetComponent<UIButton>().isEnabled = false;
        checkmarkButton.GetComponent<UIButton>().isEnabled = false;
        returnToReviewButton.GetComponent<UIButton>().isEnabled = false;
        reviewButtonSample.GetComponent<UIButton>().isEnabled = false;
        returnToReviewButtonResult.GetComponent<UIButton>().isEnabled = false;
        returnToReviewButtonAlignment.GetComponent<UIButton>().isEnabled = false;
        returnToReviewButtonShims.GetComponent<UIButton>().isEnabled = false;
        whiteShimsButton.GetComponent<UIButton>().isEnabled = false;
        yellowShimsButton.GetComponent<UIButton>().isEnabled = false;
    }

    void EnableSystemButtons()
    {
        settingsButton.GetComponent<UIButton>().isEnabled = true;
        yellowTapeMeasure.GetComponent<UIButton>().isEnabled = true;
        tapeMeasure.GetComponent<UIButton>().isEnabled = true;
        startDialReadingButton.GetComponent<UIButton>().isEnabled = true;
        softfootButton.GetComponent<UIButton>().isEnabled = true;
        yellowAdjustMotorButton.GetComponent<UIButton>().isEnabled = true;
        SampleButton9.GetComponent<UIButton>().isEnabled = true;
        SampleButton12.GetComponent<UIButton>().isEnabled = true;
        SampleButton3.GetComponent<UIButton>().isEnabled = true;
        checkmarkButton.GetComponent<UIButton>().isEnabled = true;
        returnToReviewButton.GetComponent<UIButton>().isEnabled = true;
        reviewButtonSample.GetComponent<UIButton>().isEnabled = true;
        returnToReviewButtonResult.GetComponent<UIButton>().isEnabled = true;
        returnToReviewButtonAlignment.GetComponent<UIButton>().isEnabled = true;
        returnToReviewButtonShims.GetComponent<UIButton>().isEnabled = true;
        whiteShimsButton.GetComponent<UIButton>().isEnabled = true;
        yellowShimsButton.GetComponent<UIButton>().isEnabled = true;
    }

    public void ThreeClockPopupDismissed()
    {
        // hides the 3 oclock popup when animation is done playing
        if (!threeClockShowing)
        {
            NGUITools.SetActive(this.threeClockPopup, false);

            if (stackedPopups > 0)
            {
                stackedPopups--;
            }
        }
    }

    public void LengthUnitMM()
    {
        // Sets the unit in both laserDials and the model. CloseSettings later saves it with
        // SaveSettingsToUserProfile.
        laserDials.inch = false;
        model.DisplayLenghtUnit = LengthUnit.METRIC;
        this.UpdateSettingsDrawer();
    }

    public void LengthUnitINCH()
    {
        laserDials.inch = true;
        model.DisplayLenghtUnit = LengthUnit.IMPERIAL;
        this.UpdateSettingsDrawer();
    }

    public void LengthUnitMMFirstTime()
    {
        // First-run variant: updates the first-run panel's checkmarks and closes the dialog after
        // 0.4 s, saving the unit there.
        laserDials.inch = false;
        model.DisplayLenghtUnit = LengthUnit.METRIC;
        this.UpdateSettingsPanel();
        this.StartCoroutine(this.DeactivateUnitChoiceDialog());
    }

    public void LengthUnitINCHFirstTime()
    {
        model.DisplayLenghtUnit = LengthUnit.IMPERIAL;
        laserDials.inch = true;
        this.UpdateSettingsPanel();
        this.StartCoroutine(this.DeactivateUnitChoiceDialog());
    }

    public void AutosaveClicked()
    {
        // Toggles autosave, which DisplayResults reads to decide on a screenshot.
        model.Autosave = !model.Autosave;
        UpdateSettingsDrawer();
    }

    public void inclinometerClicked()
    {
        // When the mode is switched on one of the three dial screens, the app returns to the
        // Review screen.
        model.InclinometersOn = !model.InclinometersOn;
        UpdateSettingsDrawer();
        if (model.ActiveScreen.Id.Equals(DisplayScreenId.Dials12oclock) || model.ActiveScreen.Id.Equals(DisplayScreenId.Dials3oclock) || model.ActiveScreen.Id.Equals(DisplayScreenId.Dials9oclock))
        {
            ReturnToReview();
        }
    }

    bool IsSettingsButtonHidden()
    {
        // True when the settings button is not active.
        return !NGUITools.GetActive(this.settingsButton);
    }

    void UpdateSettingsDrawer()
    {
        // Checkmarks follow the model's current unit, autosave and inclinometer values.
        bool isMmSelected = model.DisplayLenghtUnit == LengthUnit.METRIC;
        bool isInchSelected = model.DisplayLenghtUnit == LengthUnit.IMPERIAL;

        NGUITools.SetActive(this.mmCheckmark, isMmSelected);
        NGUITools.SetActive(this.inchCheckmark, isInchSelected);
        NGUITools.SetActive(this.autosaveCheckMark, model.Autosave);
        NGUITools.SetActive(this.inclinometerCheckMark, model.InclinometersOn);
    }

    public void CloseSettings()
    {
        bool willAppear = false;

        // Re-enables the colliders that SettingsMenuOnClick switched off on buttons that are
        // currently shown.
        if (NGUITools.GetActive(softfootButton))
        {
            softfootButton.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        }

        if (NGUITools.GetActive(remeasSoftfootButton))
        {
            remeasSoftfootButton.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        }

        if (NGUITools.GetActive(SoftfootFinishedButton))
        {
            SoftfootFinishedButton.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        }

        if (NGUITools.GetActive(ClosePopupButtonRight))
        {
            ClosePopupButtonRight.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        }

        // Started before the decrement, so the mask fades out when the drawer was the only counted
        // popup.
        this.StartCoroutine(this.fadeOutDarkMask());

        this.ToggleSettingsDrawer(willAppear);
        this.StartCoroutine(this.ToggleSettingsButton(willAppear));

        this.model.SaveSettingsToUserProfile();

        // Stops any scan started when the drawer opened, then restarts the sensor loop and traffic
        // lights if a device is connected.
        this.StopBTDiscovery();

        if (stackedPopups > 0)
        {
            stackedPopups--;
        }

        if (this.laserDials.sensorsConnected())
        {
            this.laserDials.startSensorLoop();
            this.ShowTrafficLights();
        }
    }

    public void SettingsMenuOnClick()
    {
        bool willAppear = true;

        // Turns off the colliders of the soft-foot buttons currently shown, so taps go to the
        // drawer rather than to them.
        if (NGUITools.GetActive(ClosePopupButtonRight))
        {
            ClosePopupButtonRight.GetComponent<UnityEngine.BoxCollider>().enabled = false;
        }

        if (NGUITools.GetActive(remeasSoftfootButton))
        {
            remeasSoftfootButton.GetComponent<UnityEngine.BoxCollider>().enabled = false;
        }

        if (NGUITools.GetActive(SoftfootFinishedButton))
        {
            SoftfootFinishedButton.GetComponent<UnityEngine.BoxCollider>().enabled = false;
        }

        if (NGUITools.GetActive(softfootButton))
        {
            softfootButton.GetComponent<UnityEngine.BoxCollider>().enabled = false;
        }


        this.ToggleSettingsDrawer(willAppear);
        this.StartCoroutine(this.ToggleSettingsButton(willAppear));
        // The fade starts before the count rises, so fadeInDarkMask sees 0 when no other popup is
        // open.
        this.StartCoroutine(this.fadeInDarkMask());
        this.UpdateSettingsDrawer();
        // Starts a device scan only when no device row holds a connection.
        this.StartBTDiscovery();
        stackedPopups++;
    }

    static readonly string bundleVersion = "1.2.0";
    public static float defaultCameraSpeed = 1.5f;
    /// <summary>
    /// Rotation speed is 2.5 × 1.5 = 3.75.
    /// </summary>
    public static float defaultRotationSpeed = 2.5f * defaultCameraSpeed;

    /// <summary>
    /// Computed once, when the class is first used, from the screen size at that moment. A 1280 ×
    /// 720 screen gives about 1.78.
    /// </summary>
    static float screenRatio = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;

    /// <summary>
    /// Layout constants for the drawer and mask widths. benchmarkWidth is changed to 345 by
    /// ToggleSettingsDrawer on some aspect ratios.
    /// </summary>
    static int defaultScreenHeight = 720;
    static int settingsDrawerWidth = 890;
    static int benchmarkWidth = 355;
    static int extraWidth = 2;

    void SetupSettingsDrawer()
    {
        bool willAppear = false;

        // The drawer is widened to 890 + 300 = 1190 and slid to its hidden position.
        this.settingsDrawer.GetComponent<UIWidget>().width = settingsDrawerWidth + 300;
        this.ToggleSettingsDrawer(willAppear);
        this.StartCoroutine(this.ToggleSettingsButton(willAppear));

        // The mask spans the screen width at a height of 720 plus 202. At a 1.33 ratio that is
        // about 960 + 202 = 1162.
        this.settingsDarkMask.GetComponent<UIWidget>().width = System.Convert.ToInt32(UnityEngine.Mathf.Ceil(screenRatio * defaultScreenHeight)) + extraWidth + 200;

    }

    void ToggleSettingsDrawer(bool willAppear)
    {
        float hiddenMovementEpsilon = 0.25f;

        float endPos;

        if (willAppear)
        {
            //if it is iphone5, first screen doesn't fit in screen
            if (((float)UnityEngine.Screen.width / UnityEngine.Screen.height) >= 1.6 &&
                ((float)UnityEngine.Screen.width / UnityEngine.Screen.height) < 1.74)
            {
                // For aspect ratios from 1.6 up to 1.74 the benchmark drops to 345, which shifts
                // the open drawer further right; the change is static and stays for the rest of
                // the run.
                benchmarkWidth = 345;
            }
            // Open position in world x: with a ratio of 1.78 and a benchmark of 355, 890 / 355 ≈
            // 2.51, so endPos ≈ 0.73. Hidden, the position is -(1.78 + 0.25) = -2.03.
            endPos = -(screenRatio - ((float)settingsDrawerWidth / benchmarkWidth));
            
        }
        else
        {
            endPos = -(screenRatio + hiddenMovementEpsilon);
        }

        float moveTime = 1f;
        // Slides the drawer over 1 s with a quintic ease-out.
        iTween.MoveTo(settingsDrawer, iTween.Hash("x", endPos, "time", moveTime, "easeType", iTween.EaseType.easeOutQuint));
    }

    /**
     * Hides the grey translucent panel behind the menu.
     * This is built on the stacked popup logic to avoid conflicts.
     */
    System.Collections.IEnumerator fadeOutDarkMask()
    {
        if (settingsDarkMaskShowing)
        {
            // Callers start this before lowering stackedPopups, so a count of 1 means the popup
            // being closed was the last one open.
            if (this.stackedPopups.Equals(1) || this.stackedPopups.Equals(0))
            {
                float duration = 0.5f;

                TweenAlpha.Begin(this.settingsDarkMask, duration, 0f);

                yield return new UnityEngine.WaitForSeconds(duration);

                NGUITools.SetActive(this.settingsDarkMask, false);
                settingsDarkMaskShowing = false;
            }
        }
    }

    /**
     * Shows a grey translucent panel behind the menu.
     * This is built on the stacked popup logic to avoid conflicts.
     */
    System.Collections.IEnumerator fadeInDarkMask()
    {
        // Fades in only when the mask is hidden and no popup is counted yet. Callers start it
        // before raising the count.
        if (!settingsDarkMaskShowing && stackedPopups.Equals(0))
        {
            float duration = 0.5f;

            NGUITools.SetActive(this.settingsDarkMask, true);

            // Waits one frame after activating the mask before starting its alpha tween.
            yield return null;
            TweenAlpha.Begin(this.settingsDarkMask, duration, 1f);
            settingsDarkMaskShowing = true;
        }
    }

    System.Collections.IEnumerator ToggleSettingsButton(bool willAppear)
    {
        // Opening the drawer hides the button at once; closing waits 1 s, the length of the
        // drawer's slide, before showing it again.
        float duration = (willAppear) ? 0.0f : 1f;

        yield return new UnityEngine.WaitForSeconds(duration);

        NGUITools.SetActive(this.settingsButton, !willAppear);
    }

    void UpdateSettingsPanel()
    {
        // Checkmarks for the first-run unit panel, kept separate from the drawer's checkmarks.
        bool isMmSelected = model.DisplayLenghtUnit == LengthUnit.METRIC;
        bool isInchSelected = model.DisplayLenghtUnit == LengthUnit.IMPERIAL;

        NGUITools.SetActive(this.mmCheckmarkFirstTime, isMmSelected);
        NGUITools.SetActive(this.inchCheckmarkFirstTime, isInchSelected);
    }

    System.Collections.IEnumerator DeactivateUnitChoiceDialog()
    {
        // Leaves the checkmark just set visible for 0.4 s, then closes the panel, stores the unit,
        // marks the first run as done and lowers the popup count.
        yield return new UnityEngine.WaitForSeconds(.4f);

        this.StartCoroutine(this.fadeOutDarkMask());
        NGUITools.SetActive(this.settingsPanel, false);

        PersistentUserPreferences.setLengthUnit(model.DisplayLenghtUnit);
        PersistentUserPreferences.setFirstTimeAppIsRunning(false);

        if (stackedPopups > 0)
        {
            stackedPopups--;
        }
    }

    void StartBTDiscovery()
    {
        // A scan starts only when none is running and no device row holds a connection. The list
        // polling in UpdateBTList runs whenever there is no connection.
        if (!laserDials.discovering && this.connectedDevice == null)
        {
            laserDials.startDiscovery();
        }
        if (this.connectedDevice == null)
        {
            this.StartCoroutine(UpdateBTList());
        }
    }

    void StopBTDiscovery()
    {
        this.StopActivitySpinner();

        if (laserDials.discovering)
        {
            laserDials.cancelDiscovery();
        }
    }

    void StartActivitySpinner()
    {
        NGUITools.SetActive(this.searchingAnimation, true);
    }

    void EnableButtons()
    {
        // Toggles the colliders of the three device rows; DisableButtons blocks them while a
        // connect or disconnect is in progress.
        this.D1.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        this.D2.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        this.D3.GetComponent<UnityEngine.BoxCollider>().enabled = true;
    }

    void DisableButtons()
    {
        this.D1.GetComponent<UnityEngine.BoxCollider>().enabled = false;
        this.D2.GetComponent<UnityEngine.BoxCollider>().enabled = false;
        this.D3.GetComponent<UnityEngine.BoxCollider>().enabled = false;
    }

    void StopActivitySpinner()
    {
        NGUITools.SetActive(this.searchingAnimation, false);
    }

    public void ConnectDisconnectDevice(UnityEngine.GameObject caller)
    {
        UnityEngine.Debug.Log(caller.name);

        // Rows stay blocked until OnConnectionChanged re-enables them.
        DisableButtons();

        // While connected, tapping any row disconnects: the sensor loop stops, the tapped row
        // shows "Closing...", and the app returns to the Start screen.
        if (this.laserDials.sensorsConnected())
        {
            this.laserDials.stopSensorLoop();

            if (caller.Equals(this.D1))
            {
                NGUITools.SetActive(this.D1Checkmark, false);
                NGUITools.SetActive(this.D1DeviceInfo, false);
                this.D1Text.text = "Closing...";
            }
            else if (caller.Equals(this.D2))
            {
                NGUITools.SetActive(this.D2Checkmark, false);
                NGUITools.SetActive(this.D2DeviceInfo, false);
                this.D2Text.text = "Closing...";
            }
            else if (caller.Equals(this.D3))
            {
                NGUITools.SetActive(this.D3Checkmark, false);
                NGUITools.SetActive(this.D3DeviceInfo, false);
                this.D3Text.text = "Closing...";
            }

            this.laserDials.disconnectSensors();
            ReturnToStart();
        }
        else
        {
            // While not connected, the tapped row's foundDevices entry is connected, and
            // connectedDevice is set before the connection result arrives.
            UnityEngine.Debug.Log("CONNECTING...");

            if (caller.Equals(this.D1))
            {
                this.D1Text.text = "Connecting...";
                connectedDevice = "D1";
                this.laserDials.connectSensors(foundDevices[0]);
            }
            else if (caller.Equals(this.D2))
            {
                this.D2Text.text = "Connecting...";
                connectedDevice = "D2";
                this.laserDials.connectSensors(foundDevices[1]);
            }
            else if (caller.Equals(this.D3))
            {
                this.D3Text.text = "Connecting...";
                connectedDevice = "D3";
                this.laserDials.connectSensors(foundDevices[2]);
            }
        }
    }

    System.Collections.IEnumerator UpdateBTList()
    {
        this.StartActivitySpinner();

        // Connected: only row D1 is shown, with the connected name and a checkmark. Otherwise
        // every row and checkmark is hidden before polling starts.
        if (laserDials.sensorsConnected())
        {
            this.D1Text.text = laserDials.getConnectedName();
            NGUITools.SetActive(this.D1Checkmark, true);
            NGUITools.SetActive(this.D1, true);
            NGUITools.SetActive(this.D2, false);
            NGUITools.SetActive(this.D3, false);
            NGUITools.SetActive(this.D2Checkmark, false);
            NGUITools.SetActive(this.D3Checkmark, false);
        }
        else
        {
            NGUITools.SetActive(this.D1, false);
            NGUITools.SetActive(this.D2, false);
            NGUITools.SetActive(this.D3, false);
            NGUITools.SetActive(this.D1Checkmark, false);
            NGUITools.SetActive(this.D2Checkmark, false);
            NGUITools.SetActive(this.D3Checkmark, false);
        }

        // Polls the list once a second while discovery runs. Up to three devices fill rows D1 to
        // D3; a longer list leaves the rows as they were.
        while (laserDials.discovering)
        {
            this.foundDevices = laserDials.getAvailableSensorPairs();
            foreach (var device in foundDevices)
            {
                UnityEngine.Debug.Log("Device: " + device + " Length: " + foundDevices.Length);
                switch (foundDevices.Length)
                {
                    case 1:
                        D1Text.text = foundDevices[0];
                        NGUITools.SetActive(this.D1, true);
                        break;
                    case 2:
                        D1Text.text = foundDevices[0];
                        NGUITools.SetActive(this.D1, true);
                        D2Text.text = foundDevices[1];
                        NGUITools.SetActive(this.D2, true);
                        break;
                    case 3:
                        D1Text.text = foundDevices[0];
                        NGUITools.SetActive(this.D1, true);
                        D2Text.text = foundDevices[1];
                        NGUITools.SetActive(this.D2, true);
                        D3Text.text = foundDevices[2];
                        NGUITools.SetActive(this.D3, true);
                        break;
                    default:
                        break;
                }
            }
            yield return new UnityEngine.WaitForSeconds(1);
        }
    }

    public void OnAutoconnectStarted()
    {
        UnityEngine.Debug.Log("AUTOCONNECT STARTED");
        // Shows the autoconnect indicator; OnConnectionChanged hides it once a connection is up.
        NGUITools.SetActive(autoConnect, true);
    }

    public void OnConnectionChanged()
    {
        if (laserDials.sensorsConnected())
        {
            NGUITools.SetActive(this.autoConnect, false);

            // A new connection closes the Bluetooth error popup.
            if (showingBluetoothError)
            {
                DismissBTErrorPopup();
            }

            UnityEngine.Debug.Log("CONNECTED");

            // A connection that no row tap asked for is shown in row D1 with the name from
            // laserDials.
            if (connectedDevice == null)
            {
                connectedDevice = "D1";
                D1Text.text = laserDials.getConnectedName();
                NGUITools.SetActive(D1Checkmark, true);
                NGUITools.SetActive(this.D1, true);
                NGUITools.SetActive(this.D2, false);
                NGUITools.SetActive(this.D3, false);
                NGUITools.SetActive(this.D2Checkmark, false);
                NGUITools.SetActive(this.D3Checkmark, false);

                DisplayScreenId thisScreen = this.model.ActiveScreen.Id;
                // The sensor loop is started only on screens that show live laser data.
                if (thisScreen.Equals(DisplayScreenId.Start) || thisScreen.Equals(DisplayScreenId.Result) || thisScreen.Equals(DisplayScreenId.Dials9oclock) || thisScreen.Equals(DisplayScreenId.Dials12oclock) || thisScreen.Equals(DisplayScreenId.Dials3oclock) || thisScreen.Equals(DisplayScreenId.Alignment))
                {
                    this.laserDials.startSensorLoop();
                }
            }
            else if (connectedDevice.Equals("D1"))
            {
                D1Text.text = foundDevices[0];
                NGUITools.SetActive(this.D1Checkmark, true);
                NGUITools.SetActive(this.D2, false);
                NGUITools.SetActive(this.D3, false);
            } 
            else if (connectedDevice.Equals("D2"))
            {
                this.D2Text.text = foundDevices[1];
                NGUITools.SetActive(this.D2Checkmark, true);
                NGUITools.SetActive(this.D1, false);
                NGUITools.SetActive(this.D3, false);
            }
            else if (connectedDevice.Equals("D3"))
            {
                this.D3Text.text = foundDevices[2];
                NGUITools.SetActive(this.D3Checkmark, true);
                NGUITools.SetActive(this.D1, false);
                NGUITools.SetActive(this.D2, false);
            }
            this.StopActivitySpinner();
        }
        else if (!laserDials.sensorsConnected())
        {
            UnityEngine.Debug.Log("CONNECTION DROPPED");
            if ("D1".Equals(connectedDevice))
            {
                NGUITools.SetActive(this.D1Checkmark, false);
            }
            else if ("D2".Equals(connectedDevice))
            {
                NGUITools.SetActive(this.D2Checkmark, false);
            }
            else if ("D3".Equals(connectedDevice))
            {
                NGUITools.SetActive(this.D3Checkmark, false);
            }
            connectedDevice = null;
            NGUITools.SetActive(D1DeviceInfo, false);
            NGUITools.SetActive(D2DeviceInfo, false);
            NGUITools.SetActive(D3DeviceInfo, false);
            this.StartBTDiscovery();
        }
        // Rows accept taps again whether the connection came up or dropped.
        this.EnableButtons();
    }

    public void OnDiscoveryChanged()
    {
        // Mirrors laserDials' discovery state: starting re-enables the rows and begins list
        // polling, and stopping hides the spinner.
        if (laserDials.discovering)
        {
            this.EnableButtons();
            StartBTDiscovery();
        }
        else if (!laserDials.discovering)
        {
            StopBTDiscovery();
        }
    }

    void OnBatteryChanged()
    {
        // Battery events only refresh the icons of the connected row.
        this.UpdateBattery();
    }

    void UpdateBattery()
    {
        if (this.laserDials.sensorsConnected())
        {
            int mBatt = laserDials.getMBatt();
            int sBatt = laserDials.getSBatt();
            
            // Debugging purposes only
            EvnelioBluetooth.Debugprint("Battery M: " + mBatt);
            EvnelioBluetooth.Debugprint("Battery S: " + sBatt);

            // Level 1 to 5: a warning flag forces 1; otherwise 82 and above gives 5, 65 gives 4,
            // 47 gives 3, 30 gives 2, and anything lower gives 1. A reading of 70, for example,
            // gives level 4.
            int mCap = 0, sCap = 0;

            if (laserDials.checkBatteryWarningM())
            {
                mCap = 1;
            }
            else if (mBatt >= 82)
            {
                mCap = 5;
            }
            else if (mBatt >= 65)
            {
                mCap = 4;
            }
            else if (mBatt >= 47)
            {
                mCap = 3;
            }
            else if (mBatt >= 30)
            {
                mCap = 2;
            }
            else
            {
                mCap = 1;
            }

            if (laserDials.checkBatteryWarningS())
            {
                sCap = 1;
            }
            else if (sBatt >= 82)
            {
                sCap = 5;
            }
            else if (sBatt >= 65)
            {
                sCap = 4;
            }
            else if (sBatt >= 47)
            {
                sCap = 3;
            }
            else if (sBatt >= 30)
            {
                sCap = 2;
            }
            else
            {
                sCap = 1;
            }

            // Re-arms the low-battery popup once both batteries read 50 or more with no warning.
            if (mBatt >= 50 && sBatt >= 50 && !laserDials.checkBatteryWarningM() && !laserDials.checkBatteryWarningS() && lowBatteryPopupShown)
            {
                this.lowBatteryPopupShown = false;
            }

            // The level number is appended to the battery sprite name for the connected row, and
            // that row's info is shown.
            if (this.connectedDevice != null)
            {
                if (this.connectedDevice.Equals("D1"))
            {
                    D1MBatterySprite.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat_" + mCap);
                    D1SBatterySprite.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat_" + sCap);

                    NGUITools.SetActive(this.D1DeviceInfo, true);
                }
                else if (this.connectedDevice.Equals("D2"))
                {
                    D2MBatterySprite.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat_" + mCap);
                    D2SBatterySprite.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat_" + sCap);

                    NGUITools.SetActive(this.D2DeviceInfo, true);
                } 
                else if (this.connectedDevice.Equals("D3"))
                {
                    D3MBatterySprite.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat_" + mCap);
                    D3SBatterySprite.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat_" + sCap);

                    NGUITools.SetActive(this.D3DeviceInfo, true);
                }
            }
        }
    }

    void OnLaserHitChanged()
    {
        // Both lasers hitting closes the no-hit popup.
        if (laserDials.getLaserHitM() && laserDials.getLaserHitS() && noHitPopup.activeSelf)
        {
            DismissNoHitPopup();
            laserHit = true;
        }

        // Both hitting away from Start shows the lights and hides them after 2 s. Both hitting on
        // Start leaves them up. A miss clears laserHit and shows them.
        if (laserDials.getLaserHitM() && laserDials.getLaserHitS() &&
            this.model.ActiveScreen.Id != DisplayScreenId.Start)
        {
            laserHit = true;
            DismissTrafficLights();
        }
        else if (this.laserDials.getLaserHitM() && laserDials.getLaserHitS())
        {
            laserHit = true;
            ShowTrafficLights();
        }
        else
        {
            laserHit = false;
            ShowTrafficLights();
        }
        EvnelioBluetooth.Debugprint("LASERHIT: " + laserHit);


    }

    void ShowTrafficLights()
    {
        // only shows if not on a distance input, result or shims screen
        if (this.model.ActiveScreen.GetType() != typeof(DistanceInputScreen) &&
            this.model.ActiveScreen.Id != DisplayScreenId.Result &&
            this.model.ActiveScreen.Id != DisplayScreenId.Shims)
        {
            // S and M each show green or red. Any miss also hides the sample buttons.
            if (laserDials.getLaserHitS())
            {
                NGUITools.SetActive(S_green, true);
                NGUITools.SetActive(S_red, false);
            }
            else
            {
                NGUITools.SetActive(S_green, false);
                NGUITools.SetActive(S_red, true);
            }
            if (laserDials.getLaserHitM())
            {
                NGUITools.SetActive(M_green, true);
                NGUITools.SetActive(M_red, false);
            }
            else
            {
                NGUITools.SetActive(M_green, false);
                NGUITools.SetActive(M_red, true);
            }

            NGUITools.SetActive(this.stopSigns, true);

            if (!laserDials.getLaserHitM() || !laserDials.getLaserHitS())
            {
                DisableSampleButton();
            }
        }
    }

    void DismissTrafficLightsNow()
    {
        // Hides the lights at once, without the 2 s delay.
        NGUITools.SetActive(this.stopSigns, false);
    }

    void DismissTrafficLights()
    {
        // Shows the current state first, so the user sees green before the lights go away.
        this.ShowTrafficLights();
        this.StartCoroutine(HideTrafficLights());
    }

    System.Collections.IEnumerator HideTrafficLights()
    {
        // Waits 2 s, then hides the lights only if both lasers still hit; a miss during the wait
        // keeps them up.
        float dismissTime = UnityEngine.Time.time + 2f;
        while (UnityEngine.Time.time < dismissTime) { yield return null; }

        if (this.laserHit)
        {
            NGUITools.SetActive(this.stopSigns, false);
        }


    }

    void ToggleSMValues()
    {
        // Flips the readouts between shown and hidden.
        if (this.SMValues.gameObject.activeSelf)
        {
            NGUITools.SetActive(this.SMValues, false);
        }
        else
        {
            NGUITools.SetActive(this.SMValues, true);
        }
    }

    void OnLaserAdjusted(bool adjusted)
    {
        // Stores the flag that Update checks. Only a true value starts the sensor loop.
        this.laserAdjusted = adjusted;
        EvnelioBluetooth.Debugprint("STARTING SENSOR LOOP: " + adjusted);
        if (!adjusted)
        {
        }
        else if (adjusted)
        {
            this.laserDials.startSensorLoop();
        }
    }

    void OnSamplingStop(bool finished)
    {
        // A finished sample presses OK in the model, which moves on as the numpad's done button
        // does.
        if (finished)
        {
            model.processNumpadButtonPressed(NumpadButton.OK);
        }
        // Undoes what TakeSample disabled.
        NGUITools.SetActive(this.activitySpinner, false);
        this.reviewButtonSample.isEnabled = true;
        this.EnableSystemButtons();
        // Manual adjustment resumes for any next point up to 90, which covers -90, 0 and 90.
        if (laserDials.getNextMeasPoint() <= 90)
        {
            adjustingLasersManually = true;
        }
    }

    // Button onclick
    public void TakeSample()
    {
        // Sampling needs laserDials to be measuring. Manual adjustment pauses while the capture,
        // started with an argument of 5, runs. On success the buttons are blocked and the spinner
        // shown until OnSamplingStop.
        if (laserDials.measuring)
        {
            adjustingLasersManually = false;
            if (laserDials.startPointCapture(5))
            {
                DisableSampleButton();
                this.reviewButtonSample.isEnabled = false;
                this.DisableSystemButtons();
                NGUITools.SetActive(this.activitySpinner, true);
            }
            else
            {
                UnityEngine.Debug.LogWarning("Failed to start PointCapture point " + laserDials.getNextMeasPoint());
            }
        }
        else
        {
            UnityEngine.Debug.LogWarning("Can't start PointCapture point " + laserDials.getNextMeasPoint() + " because !measuring");
        }
    }

    void EnableSampleButton()
    {
        NGUITools.SetActive(this.activitySpinner, false);
        // Shows only the button for laserDials' next point: -90 for 9, 0 for 12 and 90 for 3
        // o'clock.
        switch (laserDials.getNextMeasPoint())
        {
            case -90:
                NGUITools.SetActive(this.SampleButton9, true);
                break;
            case 0:
                NGUITools.SetActive(this.SampleButton12, true);
                break;
            case 90:
                NGUITools.SetActive(this.SampleButton3, true);
                break;
        }
    }

    void DisableSampleButton()
    {
        // Hides all three sample buttons.
        NGUITools.SetActive(this.SampleButton9, false);
        NGUITools.SetActive(this.SampleButton12, false);
        NGUITools.SetActive(this.SampleButton3, false);
    }

    
    public void ShimsButtonPressed() 
    {
        // Both buttons simply advance the model to its next screen.
        model.MoveToNextScreen();
    }

    
    public void AdjustMotorButton()
    {
        model.MoveToNextScreen();
    }
    

    public void StartDialReadingButtonOnClick()
    {
        // Both lasers must hit, otherwise the no-hit popup is shown.
        if (!laserDials.getLaserHitS() || !laserDials.getLaserHitM())
        {
            ShowNoHitPopup();
        }
        else
        {
            model.StartDialReadings();
        }
    }


    public void ReturnToReview()
    {
        // Stops the per-frame alignment and adjustment work, resets laserDials' measurement and
        // sends the model back to the Review screen.
        alignmentActive = false;
        adjustingLasersManually = false;
        laserDials.remeasure();
        model.ReturnToReview();
        NGUITools.SetActive(this.rotatingGhost, false);
        // Returns the ghost and shaft to identity rotation, ready for the next dial sequence.
        rotatingGhost.transform.rotation = UnityEngine.Quaternion.identity;
        rotatingShaft.transform.rotation = UnityEngine.Quaternion.identity;

        foreach (var item in gameObjectsToReset)
        {
            if (item != null)
            {
                NGUITools.SetActive(item, false);
            }
        }

        if (UnityEngine.Camera.main.aspect <= 1.5f) 
        {
            NGUITools.SetActive(reviewLogo, false);
            NGUITools.SetActive(sampleLogo, false);
        } 
        else 
        {
            NGUITools.SetActive(reviewLogo, true);
            NGUITools.SetActive(sampleLogo, true);
        }

        NGUITools.SetActive(this.SMValues, true);
        NGUITools.SetActive(stopSigns, true);
        NGUITools.SetActive(this.startDialReadingButton, true);
        NGUITools.SetActive(this.softfootButton, true);
        NGUITools.SetActive(this.tapeMeasure, true);

        // Redraws the menu widgets and blends back to the standard matrices if the last screen was
        // a distance input, then restarts the sensor loop.
        this.ActivateMenuScreenGUI();

        laserDials.startSensorLoop();

    }

    public void ReturnToStart()
    {
        // Does what ReturnToReview does, and also forgets every distance.
        alignmentActive = false;
        adjustingLasersManually = false;
        laserDials.remeasure();
        model.ReturnToStart();
        NGUITools.SetActive(this.rotatingGhost, false);
        rotatingGhost.transform.rotation = UnityEngine.Quaternion.identity;
        rotatingShaft.transform.rotation = UnityEngine.Quaternion.identity;

        foreach (var item in gameObjectsToReset)
        {
            if (item != null)
            {
                NGUITools.SetActive(item, false);
            }
        }

        NGUITools.SetActive(this.SMValues, false);
        NGUITools.SetActive(stopSigns, false);

        // Each distance screen loses its taken flag, its value (set to NaN) and its display
        // string, and c2mEntered is cleared.
        this.model.distanceS2MScreen.measurementTaken = false;
        this.model.distanceC2MScreen.measurementTaken = false;
        this.model.distanceM2FScreen.measurementTaken = false;
        this.model.distanceF2FScreen.measurementTaken = false;

        this.model.distanceS2MScreen.DistanceMm = double.NaN;
        this.model.distanceC2MScreen.DistanceMm = double.NaN;
        this.model.distanceM2FScreen.DistanceMm = double.NaN;
        this.model.distanceF2FScreen.DistanceMm = double.NaN;

        this.model.distanceS2MScreen.DistanceString = null;
        this.model.distanceC2MScreen.DistanceString = null;
        this.model.distanceM2FScreen.DistanceString = null;
        this.model.distanceF2FScreen.DistanceString = null;

        this.model.c2mEntered = false;

        // Re-enables the soft-foot colliders in case the settings drawer disabled them.
        softfootButton.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        remeasSoftfootButton.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        SoftfootFinishedButton.GetComponent<UnityEngine.BoxCollider>().enabled = true;
        ClosePopupButtonRight.GetComponent<UnityEngine.BoxCollider>().enabled = true;

        this.ActivateMenuScreenGUI();
    }

    void OnLowBattery()
    {
        // Shows the popup at most once until UpdateBattery or a pause re-arms it. The levels
        // follow the same 1 to 5 scheme as UpdateBattery, using the large battery sprites.
        if (!lowBatteryPopupShown)
        {
            int mBatt = laserDials.getMBatt();
            int sBatt = laserDials.getSBatt();

            int mCap = 0, sCap = 0;

            if (laserDials.checkBatteryWarningM())
            {
                mCap = 1;
            }
            else if (mBatt >= 82)
            {
                mCap = 5;
            }
            else if (mBatt >= 65)
            {
                mCap = 4;
            }
            else if (mBatt >= 47)
            {
                mCap = 3;
            }
            else if (mBatt >= 30)
            {
                mCap = 2;
            }
            else
            {
                mCap = 1;
            }

            if (laserDials.checkBatteryWarningS())
            {
                sCap = 1;
            }
            else if (sBatt >= 82)
            {
                sCap = 5;
            }
            else if (sBatt >= 65)
            {
                sCap = 4;
            }
            else if (sBatt >= 47)
            {
                sCap = 3;
            }
            else if (sBatt >= 30)
            {
                sCap = 2;
            }
            else
            {
                sCap = 1;
            }

            popupMBattery.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat-big_" + mCap);
            popupSBattery.GetComponent<UISprite>().spriteName = string.Format("dials-kit-bt-bat-big_" + sCap);

            lowBatteryPopupShown = true;

            this.StartCoroutine(this.fadeInDarkMask());

            // Toggling the TweenOffset slides the popup in; DismissBatteryPopup toggles it back
            // out.
            lowBatteryPopup.GetComponent<TweenOffset>().Toggle();
            NGUITools.SetActive(this.lowBatteryPopup, true);

            stackedPopups++;
        }
    }

    public void DismissBatteryPopup()
    {
        // lowBatteryPopupShown stays set, so the popup does not return until it is re-armed.
        this.StartCoroutine(this.fadeOutDarkMask());

        lowBatteryPopup.GetComponent<TweenOffset>().Toggle();

        if (stackedPopups > 0)
        {
            stackedPopups--;
        }
    }

    System.Collections.IEnumerator ShowSoftGuideRight()
    {
        // After half a second, activates the guide if it is inactive, or fades the guide and close
        // button back in, and enables the close button's UIButton component.
        yield return new UnityEngine.WaitForSeconds(0.5f);
        if (!NGUITools.GetActive(SoftGuideRight))
        {
            NGUITools.SetActive(SoftGuideRight, true);
        }
        else
        {
            SoftGuideRight.GetComponent<TweenAlpha>().Play(true);
            ClosePopupButtonRight.GetComponent<TweenAlpha>().Play(true);
        }
        ClosePopupButtonRight.GetComponent<UIButton>().enabled = true;
    }

    public void DismissSoftGuideRight()
    {
        // Fades out only elements that are still visible above 0.1 alpha, so a faded element is
        // not played again.
        if (SoftGuideRight.GetComponent<TweenAlpha>().alpha > 0.1f)
        {
            SoftGuideRight.GetComponent<TweenAlpha>().Play(false);
        }

        if (ClosePopupButtonRight.GetComponent<TweenAlpha>().alpha > 0.1f)
        {
            ClosePopupButtonRight.GetComponent<TweenAlpha>().Play(false);
        }
        ClosePopupButtonRight.GetComponent<UIButton>().enabled = false;
    }

    void ShowNoHitPopup()
    {
        // The no-hit popup appears only on the Start and Review screens, and only once until it is
        // dismissed.
        DisplayScreenId screenId = this.model.ActiveScreen.Id;
        if (screenId.Equals(DisplayScreenId.Start) || screenId.Equals(DisplayScreenId.Review))
        {
            if (!showingNoHitPopup)
            {
                this.StartCoroutine(this.fadeInDarkMask());
                noHitPopup.GetComponent<TweenOffset>().Toggle();
                NGUITools.SetActive(noHitPopup, true);
                showingNoHitPopup = true;
                stackedPopups++;
            }
        }
    }

    public void DismissNoHitPopup()
    {
        // Acts only when the popup is showing; the fade starts before the count drops.
        if (showingNoHitPopup)
        {
            this.StartCoroutine(this.fadeOutDarkMask());
            noHitPopup.GetComponent<TweenOffset>().Toggle();
            showingNoHitPopup = false;

            if (stackedPopups > 0)
            {
                stackedPopups--;
            }
        }
    }

    void ShowBluetoothErrorPopup()
    {
        DisplayScreenId screenId = this.model.ActiveScreen.Id;
        // On Start and MachineName the popup offers a dismiss button instead of the searching
        // indicator.
        if (screenId.Equals(DisplayScreenId.Start) || screenId.Equals(DisplayScreenId.MachineName))
        {
            NGUITools.SetActive(btDismissButton, true);
            NGUITools.SetActive(searchingActivity, false);
        }

        // Only the first call since the last dismissal opens the popup; later calls just add to
        // the count.
        if (btErrorCount++ == 0)
        {
            this.DisableSystemButtons();
            this.StartCoroutine(this.fadeInDarkMask());
            noBTPopup.GetComponent<TweenOffset>().Toggle();
            NGUITools.SetActive(this.noBTPopup, true);
            showingBluetoothError = true;
            stackedPopups++;
        }
    }

    void OnBluetoothError(bool available, bool enabled)
    {
        // Forgets the connected row. Distance-input, Start and MachineName screens get no popup
        // here; every other screen shows it with the searching indicator and no dismiss button.
        connectedDevice = null;
        switch (model.ActiveScreen.Id)
        {
            case DisplayScreenId.S2M:
                break;

            case DisplayScreenId.C2M:
                break;

            case DisplayScreenId.M2F:
                break;

            case DisplayScreenId.F2F:
                break;

            case DisplayScreenId.Start:
                break;

            case DisplayScreenId.MachineName:
                break;

            default:
                NGUITools.SetActive(btDismissButton, false);
                NGUITools.SetActive(searchingActivity, true);
                ShowBluetoothErrorPopup();
                break;
        }
    }
    public void DismissBTErrorPopup()
    {
        // Resets the error count, so the next error opens the popup again.
        btErrorCount = 0;
        showingBluetoothError = false;
        EnableSystemButtons();
        this.StartCoroutine(this.fadeOutDarkMask());
        noBTPopup.GetComponent<TweenOffset>().Toggle();

        if (stackedPopups > 0)
        {
            stackedPopups--;
        }
    }

    public void NumpadButtonZeroPressed()
    {
        // Each numpad handler passes its key to the model, which updates the entry and calls
        // RefreshGUI.
        this.model.processNumpadButtonPressed(NumpadButton.ZERO);
    }

    public void NumpadButtonOnePressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.ONE);
    }

    public void NumpadButtonTwoPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.TWO);
    }

    public void NumpadButtonThreePressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.THREE);
    }

    public void NumpadButtonFourPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.FOUR);
    }

    public void NumpadButtonFivePressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.FIVE);
    }

    public void NumpadButtonSixPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.SIX);
    }

    public void NumpadButtonSevenPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.SEVEN);
    }

    public void NumpadButtonEightPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.EIGHT);
    }

    public void NumpadButtonNinePressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.NINE);
    }

    public void NumpadButtonPointPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.POINT);
    }

    public void NumpadButtonBackPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.BACKSPACE);
    }

    public void NumpadButtonCPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.C);
    }

    public void NumpadButtonPosNegPressed()
    {
        this.model.processNumpadButtonPressed(NumpadButton.POSITIVE_NEGATIVE);
    }

    public void NumpadButtonDonePressed()
    {
        // Hides OK at once, so the entry cannot be confirmed twice while the model moves on.
        NGUITools.SetActive(this.checkmarkButton, false);
        this.model.processNumpadButtonPressed(NumpadButton.OK);
    }

}
