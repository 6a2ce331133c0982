/*
 * Runs two Bluetooth laser sensors, TDM and TDS, as one Unity component. It discovers and connects
 * them, paces a request-and-reply command loop, and turns their readings into vertical and
 * horizontal angle and offset results, values at two feet, shim sizes and soft foot readings.
 * Every message from EvnelioBluetooth arrives through rxHandler, which hands sensor replies to the
 * matching LaserDialsSensor and then usually calls sendNextMessage, so commands go out one per
 * answer. sendNextMessage picks the next command from comState, Update resends when a reply is
 * overdue, and the distance setters must run before adjustment or results make sense.
 */
using UnityEngine;
using System.Collections;

public class LaserDials : MonoBehaviour {
	/// <summary>
	/// Section formats are positive;negative;zero, so every result carries a sign: 0.123 prints as
	/// "+0.12", -0.5 as "-0.50" and zero as "+0.00".
	/// </summary>
	private const string resultformatmmcoupl = "+0.00;-0.00;+0.00";
	private const string resultformatmmfoot = "+0.00;-0.00;+0.00";
	private const string shimformatmm = "0.00";

	/// <summary>
	/// Inch-mode formats give coupling results one decimal and foot values and shims whole numbers,
	/// to suit the mils scale that mm2mils produces.
	/// </summary>
	private const string resultformatinchcoupl = "+0.0;-0.0;+0.0";
	private const string resultformatinchfoot = "+0;-0;+0";
	private const string shimformatinch = "0";

	/// <summary>
	/// Compared with each LaserDialsSensor's connectStatus. Connecting and disconnecting block
	/// startDiscovery, and connectionRoutine acts only on disconnected and isconnected.
	/// </summary>
	private const int disconnected = 0;
	private const int bonding = 1;
	private const int connecting = 2;
	private const int isconnected = 3;
	private const int disconnecting = 4;
	private const int unbonding = 5;
	/// <summary>
	/// Subtracted and added back in every foot distance sum, so it cancels there: c2mCalc - 8 +
	/// (m2fCalc + 8) equals c2mCalc + m2fCalc. It does not cancel in getVOResult and getHOResult,
	/// which use c2mCalc - 8 alone.
	/// </summary>
	private const int ROD_SENSOR_OFFSET = 8;

	/// <summary>
	/// Set by startSensorLoop and cleared by stopSensorLoop. While it is false, a battery reply
	/// from TDM also triggers a TDS battery request.
	/// </summary>
	public bool measuring = false;
	/// <summary>
	/// Number of TDS "Y," replies still needed for the current point. rxHandler counts it down and
	/// captures the point when it reaches zero.
	/// </summary>
	public int sampling = 0;
	public bool discovering = false;
	private int connectFail = 0;
	private bool userconnect = false;
	private bool bluetoothavailable = false;
	public bool forceValues = false;
	/// <summary>
	/// Angle tolerance is checked after the angle is scaled by 100, and offset tolerance is checked
	/// against millimetres; see getAngTol and getOffsTol.
	/// </summary>
	public  const float angletol = (0.08f);
	public  const float offsettol = (0.1f);
	public delegate void BluetoothErrorCallback (bool available, bool enabled);
	public delegate void BluetoothCallback();
	public delegate void DiscoveryCallback();
	public delegate void LaserHitCallback();
	public delegate void BatteryCallback();
	public delegate void BatteryLowCallback();
	public delegate void LaserAdjustCallback(bool adjusted);
	public delegate void SamplingStopCallback(bool finished);
	public delegate void UnitChangedCallback(bool inchIsOn);
	public delegate void AutoconnectingCallback();

	/// <summary>
	/// Each callback property holds one delegate. Every place that raises one checks for null
	/// first, so unset callbacks are simply skipped.
	/// </summary>
	public BluetoothErrorCallback OnBluetoothError { set; get;}
	public BluetoothCallback OnConnectionChanged { set; get;}
	public DiscoveryCallback OnDiscoveryChanged { set; get;}
    public LaserHitCallback OnLaserHitChanged { set; get; }
	public BatteryCallback OnBattery { set; get; }
	public BatteryLowCallback OnLowBattery { set; get; }
	public LaserAdjustCallback OnLaserAdjusted { set;  get; }
	public SamplingStopCallback OnSamplingStop { set; get; }
	public UnitChangedCallback OnUnitChanged { set; get; }
	public AutoconnectingCallback OnAutoconnectStarted { set; get;}

	/// <summary>
	/// Unit mode. It is false at construction, so the constructor always picks the millimetre
	/// formats. Change it only through the inch property, so the formats, perdist and OnUnitChanged
	/// stay in step.
	/// </summary>
	private bool Inch;
	private string resultformat;
	private string resultformatfoot;
	private string shimformat;

	/// <summary>
	/// Distances as entered, in display units; NaN until set.
	/// </summary>
	private float s2mDisp = float.NaN;
	private float c2mDisp = float.NaN;
	private float m2fDisp = float.NaN;
	private float f2fDisp = float.NaN;

	/// <summary>
	/// The same distances in millimetres, converted with the unit mode in force when each setter
	/// ran. A later unit change leaves them unchanged. All formulas use these values.
	/// </summary>
	private float s2mCalc = float.NaN;
	private float c2mCalc = float.NaN;
	private float m2fCalc = float.NaN;
	private float f2fCalc = float.NaN;

	/// <summary>
	/// Three rotation points, filled in order by rxHandler. Their fields stay NaN until captured,
	/// which makes every derived result NaN.
	/// </summary>
	private LaserDials.HSAMeasurepoint[] Measurepoints = new LaserDials.HSAMeasurepoint[3];

	/// <summary>
	/// Index of the next point to fill, 0 to 3. At 3 all points are taken and further captures are
	/// ignored.
	/// </summary>
	private int nextMeasPoint;
	/// <summary>
	/// Step of the repeating measurement cycle, 1 to 10. sensorLoop post-increments it, so it holds
	/// the step that runs next.
	/// </summary>
	private int sensorLoopstate = 1;
	/// <summary>
	/// Starts at 10, so the first cycle begins with a TDM battery read.
	/// </summary>
	private int battcount = 10;
	private int tenKvalue = 70;
	public string sensorMname = string.Empty;
	public string sensorSname = string.Empty;
	private LaserDialsSensor TDM;
	private LaserDialsSensor TDS;
	private int noOfSamples = 0;
	/// <summary>
	/// 0 idle, 1 laser adjustment, 2 measurement cycle, 3 startup sequence; sendNextMessage
	/// dispatches on it.
	/// </summary>
	private int comState = 0;
	/// <summary>
	/// adjustloopstate is the step of AdjustLasersLoop, 0 to 10. adjustmethodstate is the sub-step
	/// of AdjustLaser, 0 to 3. adjustmethodtimeout counts AdjustLaser calls for one unit.
	/// </summary>
	private int adjustloopstate = 0;
	private int adjustmethodstate = 0;
	/// <summary>
	/// Discovery results appended from "found bt:" messages and split on ';'. Cleared when a
	/// discovery starts.
	/// </summary>
	private string availableSensors = string.Empty;
	/// <summary>
	/// Enables automatic discovery and connection to the first complete pair. Any manual connect,
	/// disconnect or cancelDiscovery clears it.
	/// </summary>
	private bool autosearchnconnect = true;
	/// <summary>
	/// Working values of AdjustLaser. iX1 and iX2 are the last readings and iSum is their total.
	/// iAdjust is the next change to iSetting, which is the 50k pot value. step is the measured
	/// response per setting unit, and stepbackup is its floor.
	/// </summary>
	private int iX1 = 0;
	private int iX2 = 0;
	private int iDiff = 0;
	private int iSum = 0;
	private float iAdjust = 0;
	private int iSetting = 0;
	private int adjustCount = 0;
	private int stepbackup = 0;
	private int step = 30;
	public string perdist = "/100";
	private int adjustmethodtimeout = 0;
	/// <summary>
	/// Four-sample window of soft foot differences, newest at index 0. A NaN slot means the window
	/// is still filling.
	/// </summary>
	private float[] unsortedvector = new float[4];
	private int batteryFilter = 0;
	private int footLoopCounter = 0;
	/// <summary>
	/// Raw Y averages taken while the window fills; later soft foot samples are measured against
	/// them.
	/// </summary>
	private float MYSoftfootoffset;
	private float SYSoftfootoffset;
	/// <summary>
	/// Running bounds for the active foot. softmin starts high, so the first steady window only
	/// sets softmax.
	/// </summary>
	private float softmax = 0;
	private float softmin = 10000;
	private int activefoot = 0;
	private float softfoot1value = float.NaN;
	private float softfoot2value = float.NaN;
	private float softfoot3value = float.NaN;
	private float softfoot4value = float.NaN;
	/// <summary>
	/// Acceptance band for iSum in AdjustLaser. It is rewritten every adjustment round and widens
	/// as calls accumulate.
	/// </summary>
	private int upperAdjustLimit = 2020;
	private int lowerAdjustLimit = 1820;
	/// <summary>
	/// Deadline for the next reply. It is pushed 15 seconds ahead each time sensorLoop or
	/// sensorStartupLoop sends a command, and Update checks it.
	/// </summary>
	private System.DateTime timeout;
	/// <summary>
	/// Startup step, 0 to 6. disconnectSensors resets it, so a new connection runs the full startup
	/// again.
	/// </summary>
	private int startsensorsloopstate = 0;
	private bool sensorsStarted = false;
	/// <summary>
	/// Keeps the measuring flag across a pause, because stopSensorLoop clears measuring before
	/// resume can read it.
	/// </summary>
	private bool stateHolderForMeasuringBoolean;
	/// <summary>
	/// Counts watchdog expiries in the measurement cycle. It is reset only when the loop is
	/// restarted.
	/// </summary>
	private int timeoutcounter = 0;

    /// <summary>
    /// Points to the most recently constructed instance.
    /// </summary>
    public static LaserDials instance { get; private set; }
	
	/// <summary>
	/// Creates the three empty points and both sensor objects. TDM is built with "2" and TDS with
	/// "1", matching the "&lt;0:2:" and "&lt;0:1:" prefixes that rxHandler routes to them.
	/// </summary>
	public LaserDials() {
		EvnelioBluetooth.Debugprint ("JR LaserDials constructor " + angletol + " " + offsettol);
		instance = this;
		this.Measurepoints[0] = new LaserDials.HSAMeasurepoint();
		this.Measurepoints[1] = new LaserDials.HSAMeasurepoint();
		this.Measurepoints[2] = new LaserDials.HSAMeasurepoint();
		this.comState = 0;
		this.TDM = new LaserDialsSensor("2");
		this.TDS = new LaserDialsSensor("1");
		if (this.Inch) {
			this.resultformat = LaserDials.resultformatinchcoupl;
			this.resultformatfoot = LaserDials.resultformatinchfoot;
			this.shimformat = LaserDials.shimformatinch;
		} else {
			this.resultformat = LaserDials.resultformatmmcoupl;
			this.resultformatfoot = LaserDials.resultformatmmfoot;
			this.shimformat = LaserDials.shimformatmm;
		}
    }

	/// <summary>
	/// Lets other code raise the low battery callback directly.
	/// </summary>
	public void trigBatteryWarning() {
		if(this.OnLowBattery!=null){
			this.OnLowBattery();
		}
	}

	public bool inch
	{
		get { return this.Inch; }
		set { setInchMode (value); }
	}
	/// <summary>
	/// Switches perdist and the three formats, then raises OnUnitChanged. Stored distances are not
	/// converted again.
	/// </summary>
	private void setInchMode(bool inchIsOn)
	{
		this.Inch = inchIsOn;
		if (this.Inch) {
			this.perdist = "/1";
			this.resultformat = (LaserDials.resultformatinchcoupl);
			this.resultformatfoot = (LaserDials.resultformatinchfoot);
			this.shimformat = (LaserDials.shimformatinch);
		} else {
			this.perdist = "/100";
			this.resultformat = (LaserDials.resultformatmmcoupl);
			this.resultformatfoot = (LaserDials.resultformatmmfoot);
			this.shimformat = (LaserDials.shimformatmm);
		}
		if (this.OnUnitChanged != null) {
			this.OnUnitChanged (Inch);
		}
		EvnelioBluetooth.Debugprint ("Inch is " + Inch.ToString ());
		EvnelioBluetooth.Debugprint ("perdist is " + perdist);
	}
	
	/// <summary>
	/// Each conversion applies only in inch mode and returns the input unchanged otherwise; mm2mils
	/// turns 0.254 mm into 10.
	/// </summary>
	private float mm2inch ( float mm ) {
		if ( this.Inch ) {
			return mm / 25.4f;
		} else
			return mm;
	}

	private float mm2mils ( float mm ) {
		if ( this.Inch ) {
			return ( 1000.0f * mm / 25.4f );
		} else
			return mm;
	}

	private float inch2mm ( float inchval ) {
		if ( this.Inch ) {
			return inchval * 25.4f;
		} else
			return inchval;
	}
	
	/// <summary>
	/// Takes a ratio already multiplied by 100 and multiplies it by 10 more in inch mode. So a raw
	/// angle of 0.0005 shows as 0.05 in millimetre mode and as 0.5 in inch mode.
	/// </summary>
	private float mmR2inchR ( float mmR ) {
		if ( this.Inch ) {
			return 10.0f * mmR;
		} else
			return mmR;
	}
	
	private float inchR2mmR ( float inchR ) {
		if ( this.Inch ) {
			return inchR / 10.0f;
		} else
			return inchR;
	}

	private float mils2mm ( float mils ) {
		if (this.Inch) {
			return 25.4f * mils / 1000.0f;
		} else 
			return mils ;
	}
	
	/// <summary>
	/// Stores the entered value and its millimetre form: in inch mode, 10 becomes 254 in s2mCalc.
	/// </summary>
	public float s2m {
		set {
			this.s2mDisp = value;
			this.s2mCalc = inch2mm (s2mDisp);
		}
		get { return this.s2mDisp; }
	}
	
	public float c2m{
		set {
			this.c2mDisp = value;
			this.c2mCalc = inch2mm (c2mDisp);
		}
		get { return this.c2mDisp; }
	}
	
	public float m2f{
		set {
			this.m2fDisp = value;
			this.m2fCalc = inch2mm (m2fDisp);
		}
		get { return this.m2fDisp; }
	}
	
	public float f2f{
		set {
			this.f2fDisp = value;
			this.f2fCalc = inch2mm (f2fDisp);
		}
		get { return this.f2fDisp; }
	}

	public bool checkCharging() {
		if (this.TDM.charging || this.TDS.charging) {
			return true;
		}
		else return false;
	}
	public bool checkBatteryWarningM() {
		return this.TDM.batterywarning;
	}
	public bool checkBatteryWarningS() {
		return this.TDS.batterywarning;
	}
	public bool checkLaserOverflow() {
		if(TDM.laserOverflow || TDS.laserOverflow) {
			return true;
		}
		else
			return false;
	}
	
	/// <summary>
	/// Pairs entries whose text after the first 10 characters matches. "LASERDIAL" is 9 characters,
	/// so "LASERDIAL1xyz" and "LASERDIAL2xyz" both reduce to "xyz" and give the pair name "xyz".
	/// Each matching i,j adds one name, so discovery order decides the order of pairs.
	/// </summary>
	public string[] getAvailableSensorPairs(){
		string[] sensorsArray = availableSensors.Split(';');
		string availablePairs = string.Empty;
		for (int i = 0; i < sensorsArray.Length; i++) {
			if(sensorsArray[i].Contains("LASERDIAL")){
				for(int j = i + 1; j < sensorsArray.Length; j++){
					if(sensorsArray[j].Contains("LASERDIAL")){
						if(sensorsArray[i].Substring(10) == sensorsArray[j].Substring(10)){
							if(availablePairs.Length < 1)
								availablePairs += sensorsArray[i].Substring(10);
							else
								availablePairs += ";"+sensorsArray[i].Substring(10);
						}
					}
				}
			}
		}
		// The connected TDM's name is added as well, so a pair in use still appears after a new
		// discovery has cleared availableSensors.
		if(TDM.btName.Length > 10 && !availablePairs.Contains(TDM.btName.Substring(10))){
			if(availablePairs.Length < 1)
				availablePairs += TDM.btName.Substring(10);
			else
				availablePairs += ";"+TDM.btName.Substring(10);
		}
		// Splitting an empty string gives one empty entry, so an empty array is returned instead.
		if(availablePairs.Length < 1)
			return new string[0];
		return availablePairs.Split(';');
	}

	/// <summary>
	/// Waits one second, starts discovery, then tells listeners that automatic connection has
	/// begun.
	/// </summary>
	private IEnumerator delayedDiscoveryStart()
	{
		EvnelioBluetooth.Debugprint ("Entering delayedDiscoveryStart");
		yield return new WaitForSeconds (1f);
		EvnelioBluetooth.startDiscovery ();
		if (this.OnAutoconnectStarted != null) {
			this.OnAutoconnectStarted.Invoke ();
		}
	}

	/// <summary>
	/// After five seconds, creates the plugin instance under this object's name and passes the
	/// LASERDIAL filter.
	/// </summary>
	private IEnumerator delayedInitBluetooth()
	{
		EvnelioBluetooth.Debugprint ("Entering delayedInitBluetooth");
		yield return new WaitForSeconds (5f);
		EvnelioBluetooth.createBTInstance (this.name);
		string[] filter = new string[1];
		filter [0] = "LASERDIAL";
		EvnelioBluetooth.setBtUnitFilter (filter);
	}
	
	/// <summary>
	/// Starts the delayed discovery only while automatic connection is on; the return value is
	/// false.
	/// </summary>
	private bool autoconnectSensors() {
		if (autosearchnconnect) {
			StartCoroutine(delayedDiscoveryStart());
		}
		return false;
	}
	
	/// <summary>
	/// Picks one TDM and one TDS entry whose text contains name. LASERDIAL2 or LASERDIAL3 entries
	/// go to TDM and all others to TDS, and a later match replaces an earlier one. Only when both
	/// are found does it start connectionRoutine and return true. Either way, automatic connection
	/// is switched off.
	/// </summary>
	public bool connectSensors(string name){
		this.autosearchnconnect = false;
		this.userconnect = true;
		if (this.discovering) {
			EvnelioBluetooth.cancelDiscovery();
		}
		string[] sensorsArray = availableSensors.Split(';');
		this.sensorMname = string.Empty;
		this.sensorSname = string.Empty;
		for (int i = 0; i < sensorsArray.Length; i++) {
			EvnelioBluetooth.Debugprint("Checking available "+i+" "+sensorsArray[i]);
			if(sensorsArray[i].Contains(name)){
				EvnelioBluetooth.Debugprint("Setting preffered sensor "+sensorsArray[i]);
				if(sensorsArray[i].Contains("LASERDIAL2") || sensorsArray[i].Contains("LASERDIAL3")){
					this.sensorMname = sensorsArray[i];
					EvnelioBluetooth.Debugprint("sensorMname:"+this.sensorMname);
				}
				else {
					this.sensorSname = sensorsArray[i];
					EvnelioBluetooth.Debugprint("sensorSname:"+this.sensorSname);
				}
			}
		}
		if (this.sensorMname != string.Empty && this.sensorSname != string.Empty) {
			connectionManager();
			return true;
		}
		else
			return false;
	}

	/// <summary>
	/// Emptying both names makes connectionRoutine disconnect whichever sensor is connected.
	/// Clearing sensorsStarted forces the startup sequence on the next connection.
	/// </summary>
	public bool disconnectSensors() {
		this.autosearchnconnect = false;
		this.sensorsStarted = false;
		this.startsensorsloopstate = 0;
		this.sensorMname = string.Empty;
		this.sensorSname = string.Empty;
		connectionManager();
		return true;
	}
	
	private void connectionManager() {
		StartCoroutine (connectionRoutine ());
	}
	
	/// <summary>
	/// Retries once per second. While discovery runs it only keeps looping. Otherwise it handles at
	/// most one sensor per pass, in the order TDM connect, TDM disconnect, TDS connect, TDS
	/// disconnect. It ends after a pass that sent a request or found nothing to do. Each
	/// connectionManager call starts another copy of this coroutine.
	/// </summary>
	private IEnumerator connectionRoutine() {
		bool continuetrying = true;
		EvnelioBluetooth.Debugprint("Entering connectionRoutine");
		while (continuetrying) {
			if(!discovering){
			continuetrying = false;
			if (this.sensorMname != string.Empty && TDM.connectStatus == LaserDials.disconnected){
				// A pending request blocks a new connect. The flag is cleared, so the next pass
				// one second later sends the connect.
				if (!TDM.waitingforresponse) {
					cancelDiscovery();
					TDM.connect (this.sensorMname);
					EvnelioBluetooth.Debugprint("continuetrying = false");
				} else {
					TDM.waitingforresponse = false;
					continuetrying = true;
					EvnelioBluetooth.Debugprint("continuetrying = true");
				}
			} else if (this.sensorMname == string.Empty && TDM.connectStatus == LaserDials.isconnected) {
				// For disconnects the pending flag is left set, so the loop keeps waiting until
				// rxHandler or Update clears it.
				if (!TDM.waitingforresponse) {
					TDM.disconnect ();
					EvnelioBluetooth.Debugprint("continuetrying = false");
				} else {
					continuetrying = true;
					EvnelioBluetooth.Debugprint("continuetrying = true");
				}
			} else if (this.sensorSname != string.Empty && TDS.connectStatus == LaserDials.disconnected) {
				if (!TDS.waitingforresponse) {
					cancelDiscovery();
					TDS.connect (this.sensorSname);
					EvnelioBluetooth.Debugprint("continuetrying = false");
				} else {
					TDS.waitingforresponse = false;
					continuetrying = true;
					EvnelioBluetooth.Debugprint("continuetrying = true");
				}
			} else if (this.sensorSname == string.Empty && TDS.connectStatus == LaserDials.isconnected) {
				if (!TDS.waitingforresponse) {
					TDS.disconnect ();
					EvnelioBluetooth.Debugprint("continuetrying = false");
				} else {
					continuetrying = true;
					EvnelioBluetooth.Debugprint("continuetrying = true");
				}
			}
			}
			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// While either sensor is connecting or disconnecting, no discovery starts; listeners get a
	/// discovery change instead so they can refresh.
	/// </summary>
	public void startDiscovery() {
		if (TDM.connectStatus == connecting || this.TDS.connectStatus == connecting || this.TDM.connectStatus == disconnecting || this.TDS.connectStatus == disconnecting) {
				if (this.OnDiscoveryChanged != null) {
						this.OnDiscoveryChanged ();
				}
		} else {
			EvnelioBluetooth.startDiscovery ();
		}
	}
	
	/// <summary>
	/// Also ends automatic connection, which stops the discovery restart on "discovery finished".
	/// </summary>
	public void cancelDiscovery()
	{
		this.autosearchnconnect = false;
		EvnelioBluetooth.cancelDiscovery ();
	}

	/// <summary>
	/// Stops only an active capture. OnSamplingStop(false) marks it as interrupted, unlike the true
	/// sent on completion.
	/// </summary>
	private void stopSampling() {
		if(sampling > 0){
			sampling = 0;
			if(this.OnSamplingStop!=null){
				this.OnSamplingStop(false);
			}
		}
	}
	
	private IEnumerator delayedRequestBluetooth() {
		yield return new WaitForSeconds (1f);
		EvnelioBluetooth.requestBluetooth ();
	}
	
	/// <summary>
	/// Waits three seconds, then raises OnConnectionChanged.
	/// </summary>
	private IEnumerator delayedConnectedCallback() {
		yield return new WaitForSeconds (3f);
		EvnelioBluetooth.Debugprint ("Both connected. comstate: "+this.comState.ToString()+"Calling TDM.measureBatt()");
		if (this.OnConnectionChanged != null) {
			this.OnConnectionChanged();
		}
	}

	/// <summary>
	/// Returns NaN for an empty array. NaN elements after index 0 are skipped because comparisons
	/// with NaN are false; a NaN at index 0 stays the result.
	/// </summary>
	private float getHighestOutOf(float[] vect) {
		float maxvalue = float.NaN;
		if(vect.Length > 0){
			maxvalue = vect[0];
			for(int q = 1; q < vect.Length; q++){
				if(vect[q] > maxvalue)
					maxvalue = vect[q];
			}
		}
		return maxvalue;
	}

	private float getLowestOutOf(float[] vect) {
		float minvalue = float.NaN;
		if(vect.Length > 0){
			minvalue = vect[0];
			for(int q = 1; q < vect.Length; q++){
				if(vect[q] < minvalue)
					minvalue = vect[q];
			}
		}
		return minvalue;
	}

	/// <summary>
	/// Single entry point for plugin messages, and the first matching check wins. The order is TDS
	/// replies ("&lt;0:1:"), TDM replies ("&lt;0:2:"), discovery results, bonding, disconnects,
	/// socket connects and failures, discovery state, adapter errors and state, timeouts, and
	/// anything else. A sensor reply advances the command loop unless the sensor handler's result
	/// contains "NW". Timeouts and unknown messages always advance it.
	/// </summary>
	public void rxHandler(string inputs) {
		if (inputs.Contains ("<0:1:")) {
			string ret = this.TDS.rxHandler (inputs);
			// Only TDS "Y," replies count down samples, so startPointCapture(n) waits for n TDS Y
			// readings.
			if (ret.Contains ("Y,")) {
				if (sampling > 0) { 
					if(--sampling < 1){
						if(nextMeasPoint < 3){
							// C# evaluates the index, including the increment, before it calls
							// capturePointNow. So the first capture sees nextMeasPoint 1, the
							// second 2 and the third 3, which is how capturePointNow picks -90,
							// then 0 or 180, then 90.
							Measurepoints[nextMeasPoint++] = capturePointNow ();
						}
						if(this.OnSamplingStop != null){
							this.OnSamplingStop(true);
						}
					}
				} else if (activefoot > 0) {
					// Takes the change in TDS minus the change in TDM since the offsets, doubles
					// it and scales it by f2f / s2m. Both are display values, so the ratio is the
					// same in either unit. With S up 0.03, M down 0.02, f2f 400 and s2m 200,
					// diffval is 2 * 0.05 * 2 = 0.2.
					float diffval = 2f * (this.TDS.getAverageYraw(this.unsortedvector.Length) - this.SYSoftfootoffset - (this.TDM.getAverageYraw(this.unsortedvector.Length) - this.MYSoftfootoffset)) * f2f / s2m;
					// Shifts the window one place so the newest value goes in at index 0.
					for (int i = this.unsortedvector.Length - 1; i > 0; i--) {
						this.unsortedvector[i] = this.unsortedvector[i-1];
					}
					this.unsortedvector[0] = diffval;
					// Until four values exist, the oldest slot is NaN and the offsets are taken
					// again instead, so the baseline follows the first three readings.
					if(!float.IsNaN(this.unsortedvector[this.unsortedvector.Length - 1])) {
						// softmax only rises to a window's lowest value, and softmin only falls to
						// a window's highest, so a level must hold for four readings in a row to
						// count. Windows of 0.05 first set softmax and then softmin to 0.05. A
						// later steady 0.12 raises softmax, giving a foot value of 0.07.
						if(this.getLowestOutOf(this.unsortedvector) > this.softmax) {
							this.softmax = this.getLowestOutOf(this.unsortedvector);
						} else if(this.getHighestOutOf(this.unsortedvector) < this.softmin) {
							this.softmin = this.getHighestOutOf(this.unsortedvector);
						}
						
						EvnelioBluetooth.Debugprint("Soft max: "+this.softmax+"   min: "+this.softmin);
						// Until both bounds are set, softmax is below softmin and the foot reads
						// 0.
						if(this.softmax >= this.softmin) {
							switch(this.activefoot){
							case 1: 
								this.softfoot1value = this.softmax - this.softmin;
								break;
							case 2:
								this.softfoot2value = this.softmax - this.softmin;
								break;
							case 3:
								this.softfoot3value = this.softmax - this.softmin;
								break;
							case 4:
								this.softfoot4value = this.softmax - this.softmin;
								break;
							}
						} else {
							switch(this.activefoot){
							case 1: 
								this.softfoot1value = 0f;
								break;
							case 2:
								this.softfoot2value = 0f;
								break;
							case 3:
								this.softfoot3value = 0f;
								break;
							case 4:
								this.softfoot4value = 0f;
								break;
							}
						}
					}
					else {
						this.MYSoftfootoffset = TDM.getAverageYraw(this.unsortedvector.Length);
						this.SYSoftfootoffset = TDS.getAverageYraw(this.unsortedvector.Length);
					}
				}
			}
			// A laser hit change on either sensor aborts a running capture when a hit is lost or a
			// laser overflows.
			if (ret.Contains ("LH,")) {
				if (this.OnLaserHitChanged != null) {
					this.OnLaserHitChanged ();
				}
				if (!TDS.laserhit || !TDM.laserhit || checkLaserOverflow()) {
					stopSampling ();//if sampling stop sampling
				}
			}
			if (inputs.Contains ("Battery")) {
				EvnelioBluetooth.Debugprint ("Got battery from TDS. ");
				// Battery handling waits until both sensors report a level of at least 1. A low
				// reading (below 30, or a sensor warning) must repeat on three battery replies in
				// a row before OnLowBattery fires, and the count then starts over. A good reading
				// clears the count.
				if (TDS.batterylevel >= 1 && TDM.batterylevel >= 1) {
					if (this.OnBattery != null) {
						this.OnBattery ();
					}
					if (TDS.batterylevel < 30 || TDM.batterylevel < 30 || TDS.batterywarning || TDM.batterywarning) {
						if (++this.batteryFilter > 2) {
							if (this.OnLowBattery != null) {
								this.OnLowBattery ();
								this.batteryFilter = 0;
							}
						}
					} else {
						this.batteryFilter = 0;
					}
				}
			}
			if (!ret.Contains ("NW")) {
				this.sendNextMessage ();
			}

		} else if (inputs.Contains ("<0:2:")) {
			string ret = this.TDM.rxHandler (inputs);
			if (ret.Contains ("LH,")) {
				if (this.OnLaserHitChanged != null) {
					this.OnLaserHitChanged ();
				}
				if (!TDS.laserhit || !TDM.laserhit || checkLaserOverflow()) {
					stopSampling ();//if sampling stop sampling
				}
			}
			if (inputs.Contains ("Battery")) {
				EvnelioBluetooth.Debugprint ("Got battery from TDM. ");
				// Outside measuring, a TDM battery reply triggers the TDS battery request, so one
				// check covers both sensors.
				if(!this.measuring){
					EvnelioBluetooth.Debugprint ("calling TDS.measureBatt(). ");
					TDS.measureBatt ();
				}
			}
			if (!ret.Contains ("NW")) {
				this.sendNextMessage ();
			}
		} else if (inputs.Contains ("found bt:")) {
			EvnelioBluetooth.Debugprint ("JR bt found: " + inputs);
			if (inputs.Contains ("LASERDIAL")) {
				// Keeps the text after the marker; 9 is the marker's length.
				this.availableSensors += inputs.Substring (inputs.IndexOf ("found bt:") + 9);
			}
			// With automatic connection on, the first complete pair found is connected at once.
			if (autosearchnconnect) {
				string[] availableSensorPairs = this.getAvailableSensorPairs ();
				if (availableSensorPairs.Length > 0) {
					connectSensors (availableSensorPairs [0]);
				}
				}
			} else if (inputs.Contains ("bonded bt:")) {
				EvnelioBluetooth.Debugprint ("JR Bonded:" + inputs + " , sensorMname: " + this.sensorMname + " SensorSname: " + this.sensorSname);
				// string.Contains("") is true, so an empty sensorMname makes the first branch
				// match. Both branches only log; connectionRoutine does the work.
				if (inputs.Substring (inputs.IndexOf ("bonded bt:") + 28, 14).Contains (this.sensorMname)) {
					EvnelioBluetooth.Debugprint ("JR Bonded TDM. Will try connect.");
					if (TDM.connectStatus == bonding)
						EvnelioBluetooth.Debugprint ("JR TDM status is BONDING");
				} else if (inputs.Substring (inputs.IndexOf ("bonded bt:") + 28, 14).Contains (this.sensorSname)) {
					EvnelioBluetooth.Debugprint ("JR Bonded TDS. Will try connect.");
					if (TDS.connectStatus == bonding)
						EvnelioBluetooth.Debugprint ("JR TDS status is BONDING");
				}
				connectionManager();
			} else if (inputs.Contains ("disconnected bt:")) {
				EvnelioBluetooth.Debugprint ("JR bt disconnected: " + inputs);
				// Names with LASERDIAL2 or LASERDIAL3 are handled as TDM here, and LASERDIAL1 or
				// LASERDIAL4 as TDS.
				if (inputs.Contains ("LASERDIAL2") || inputs.Contains ("LASERDIAL3")) {
					EvnelioBluetooth.Debugprint ("JR TDM disconnected");
					TDM.btName = string.Empty;
					TDM.waitingforresponse = false;
					TDM.laserhit = false;
					TDM.connectStatus = disconnected;
					stopSampling ();//if sampling stop sampling
					// A drop of a sensor that is still wanted is reported as an error, and
					// connectionRoutine reconnects it. It counts as a completed disconnect only
					// when both names are empty and the other sensor is also down.
					if (this.sensorMname != string.Empty) {
						if (this.OnLaserHitChanged != null) {
							this.OnLaserHitChanged ();
						}
						if (this.OnBluetoothError != null) {
							this.OnBluetoothError(true,true);
						}
					} else if (TDS.connectStatus == disconnected && this.sensorMname == string.Empty && this.sensorSname == string.Empty) {
						EvnelioBluetooth.Debugprint ("Both disconnected");
						if (this.OnConnectionChanged != null) {
							this.OnConnectionChanged ();
						}
					}
					connectionManager();
				} else if (inputs.Contains ("LASERDIAL1") || inputs.Contains ("LASERDIAL4")) {
					EvnelioBluetooth.Debugprint ("JR TDS disconnected");
					TDS.btName = string.Empty;
					TDS.waitingforresponse = false;
					TDS.laserhit = false;
					TDS.connectStatus = disconnected;
					stopSampling ();//if sampling stop sampling
					if (this.sensorSname != string.Empty) {
						if (this.OnLaserHitChanged != null) {
							this.OnLaserHitChanged ();
						}
						if (this.OnBluetoothError != null) {
							this.OnBluetoothError(true,true);
						}
					} else if (TDM.connectStatus == disconnected && this.sensorMname == string.Empty && this.sensorSname == string.Empty) {
						EvnelioBluetooth.Debugprint ("Both disconnected");
						if (this.OnConnectionChanged != null) {
							this.OnConnectionChanged ();
						}
					}
					connectionManager();
				}
			} else if (inputs.Contains ("connected socket")) {
				EvnelioBluetooth.Debugprint ("JR connected socket: " + inputs);
				// Socket 1 is TDS and socket 2 is TDM. Once both are up, listeners are told and a
				// command is sent, which resumes whichever loop comState names.
				if (inputs.Contains ("connected socket 1")) {
					TDS.connectStatus = isconnected;
				} else if (inputs.Contains ("connected socket 2")) {
					TDM.connectStatus = isconnected;
				}
				if (TDS.connectStatus == isconnected && TDM.connectStatus == isconnected) {
					EvnelioBluetooth.Debugprint ("JR comstate: " + this.comState);
					if (this.OnConnectionChanged != null) {
						this.OnConnectionChanged ();
					}
					userconnect = false;
					this.sendNextMessage ();
				}
				connectionManager ();
			} else if (inputs.Contains ("connect failed socket")) {
				EvnelioBluetooth.Debugprint ("connect failed socket : " + inputs);
				if (inputs.Contains ("connect failed socket 1")) {
					TDS.connectStatus = disconnected;
				} else if (inputs.Contains ("connect failed socket 2")) {
					TDM.connectStatus = disconnected;
				}
				connectionManager();
			} else if (inputs.Contains ("discovery started")) {
				availableSensors = string.Empty;
				discovering = true;
				if (this.OnDiscoveryChanged != null) {
					this.OnDiscoveryChanged ();
				}
			} else if (inputs.Contains ("discovery finished")) {
				discovering = false;
				if (this.OnDiscoveryChanged != null) {
					this.OnDiscoveryChanged ();
				}
				// Automatic connection rescans without a pause until a pair is connected or the
				// mode is switched off.
				if(autosearchnconnect){
					EvnelioBluetooth.startDiscovery();
					if(this.OnAutoconnectStarted!=null){
						this.OnAutoconnectStarted();
					}
				}
				
			} else if (inputs.Contains ("Error: Bluetooth adapter not available")) {
				if(OnBluetoothError != null) {
					OnBluetoothError(false,false);
				}
				EvnelioBluetooth.Debugprint ("Error: Bluetooth adapter not available");
			} else if (inputs.Contains ("Error: Bluetooth not enabled")) {
				// Asks for Bluetooth to be enabled; a later "Bluetooth enabled" message starts
				// automatic connection.
				EvnelioBluetooth.Debugprint ("Error: Bluetooth not enabled");
				EvnelioBluetooth.requestBluetooth ();
			} else if (inputs.Contains ("Bluetooth enabled")) {
				EvnelioBluetooth.Debugprint ("Bluetooth initiated. Starting autoconnect.");
				// Remembered so that resuming from a pause restarts automatic connection.
				bluetoothavailable = true;
				autoconnectSensors ();
			} else if (inputs.Contains ("BT state: on")) {
				EvnelioBluetooth.Debugprint ("Bluetooth on. Starting init.");
				EvnelioBluetooth.createBTInstance (this.name);
				string[] filter = new string[1];
				filter [0] = "LASERDIAL";
				EvnelioBluetooth.setBtUnitFilter (filter);
			} else if (inputs.Contains ("BT state: off")) {
				EvnelioBluetooth.Debugprint ("Bluetooth off.");
				if (OnBluetoothError != null) {
					OnBluetoothError (false,false);
				}
			} else if (inputs.Contains ("timeout")) { 
				TDS.rxHandler (inputs);
				TDM.rxHandler (inputs);
				EvnelioBluetooth.Debugprint ("TIMEOUT!!! JR " + inputs);
				connectionManager();
				this.sendNextMessage ();
			} else {
				EvnelioBluetooth.Debugprint ("JR Unknown sender. Message: " + inputs);
				connectionManager();
				this.sendNextMessage ();
			}
	}

	/// <summary>
	/// Clears the window, so the next readings rebuild the baseline, and resets the bounds. foot
	/// chooses which of the four soft foot results is written, 1 to 4.
	/// </summary>
	public void startSoftfootMeasure(int foot) {
		this.TDS.setYoffset ();
		this.TDM.setYoffset ();
		for(int i=0; i < this.unsortedvector.Length; i++){
			this.unsortedvector[i] = float.NaN;
		}
		this.footLoopCounter = 0;
		this.activefoot = foot;
		this.softmax = 0;
		this.softmin = 10000;

	}

	/// <summary>
	/// Stops updating soft foot results but keeps the last values.
	/// </summary>
	public void stopSoftfootMeasure() {
		this.activefoot = 0;
		this.TDS.clearYoffset ();
		this.TDM.clearYoffset ();
	}

	/// <summary>
	/// Sets all four results to NaN, which the string getters show as dashes.
	/// </summary>
	public void resetSoftfootMeasure()
	{
		this.activefoot = 0;
		this.softfoot1value = float.NaN;
		this.softfoot2value = float.NaN;
		this.softfoot3value = float.NaN;
		this.softfoot4value = float.NaN;
		this.softmax = 0;
		this.softmin = 10000;
	}

	/// <summary>
	/// Soft foot results show as magnitudes in shim format. A NaN whose formatted text is "NaN"
	/// becomes "-----".
	/// </summary>
	public string getSoftfoot1String()
	{
		string ret = (this.mm2mils (this.softfoot1value)).ToString (shimformat);
		if (ret == "NaN") {
			return "-----";
		} else
			return ret;
	}
	
	public string getSoftfoot2String()
	{
		string ret = (this.mm2mils (this.softfoot2value)).ToString (shimformat);
		if (ret == "NaN") {
			return "-----";
		} else
			return ret;
	}
	
	public string getSoftfoot3String()
	{
		string ret = (this.mm2mils (this.softfoot3value)).ToString (shimformat);
		if (ret == "NaN") {
			return "-----";
		} else
			return ret;
	}
	
	public string getSoftfoot4String()
	{
		string ret = (this.mm2mils (this.softfoot4value)).ToString (shimformat);
		if (ret == "NaN") {
			return "-----";
		} else
			return ret;
	}
	
	/// <summary>
	/// A zero or NaN Y reading shows as dashes.
	/// </summary>
	public string getMYstring() {
		string ret = TDM.getYdisp (this.Inch);
		if (ret == "NaN" || ret == "0") {
			return "-----";
		}
		else
			return ret;
	}
	public string getSYstring() {
		string ret = TDS.getYdisp (this.Inch);
		if (ret == "NaN" || ret == "0") {
			return "-----";
		}
		else
			return ret;
	}
	public string getMRstring() {
		return TDM.getRdisp ();
	}
	public string getSRstring() {
		return TDS.getRdisp ();
	}
	public float getMR() {
		return TDM.getR ();
	}
	public float getSR() {
		return TDS.getR ();
	}
	public int getMBatt(){
		return TDM.batterylevel;
	}
	public int getSBatt(){
		return TDS.batterylevel;
	}
	public bool getLaserHitS() {
		return this.TDS.laserhit;
	}
	public bool getLaserHitM() {
		return this.TDM.laserhit;
	}
	/// <summary>
	/// Returns the pair name (the TDM name after its first 10 characters), but only while both
	/// sensors are connected.
	/// </summary>
	public string getConnectedName() {
		EvnelioBluetooth.Debugprint ("getConnectedName " + TDM.btName + " " + TDM.btName.Length);
		if (sensorsConnected () && TDM.btName.Length > 10) {
			return TDM.btName.Substring (10);
		} else
			return string.Empty;
	}
	public bool sensorsConnected() {
		if(TDM.connectStatus == isconnected && TDS.connectStatus == isconnected) {
			return true;
		}
		else
			return false;
	}
	
	public bool btConnectedM() {
		if(TDM.connectStatus == isconnected) {
			return true;
		}
		else
			return false;
	}
	
	public bool btConnectedS() {
		if(TDS.connectStatus == isconnected) {
			return true;
		}
		else
			return false;
	}
	
	/// <summary>
	/// Only from idle does it choose a loop: the startup sequence if the sensors are not
	/// initialised, otherwise the measurement cycle. It sends the first command itself because no
	/// reply is pending. measuring is set true even when comState was busy.
	/// </summary>
	public bool startSensorLoop() {
		EvnelioBluetooth.Debugprint("startsens "+this.sensorsStarted);
		if (this.comState == 0) {
			if(!this.sensorsStarted){
				this.comState = 3;
			}
			else{
				this.comState = 2;
			}
			sendNextMessage ();
		}
		this.measuring = true;
		return this.measuring;
	}
	
	/// <summary>
	/// Stops only the startup or measurement loop and switches both lasers off; stopLaserAdjustment
	/// handles adjustment.
	/// </summary>
	public bool stopSensorLoop() {
		EvnelioBluetooth.Debugprint("STOPPED SENSORLOOP");
		if (this.comState == 2 || this.comState == 3) {
			measuring = false;
			this.comState = 0;
			TDM.setLaserOff ();
			TDS.setLaserOff ();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Requires idle and a known sensor spacing. The first step and 50k setting depend on s2mCalc
	/// in millimetres. For 300, step is 30 + 600/60 = 40 and iSetting is (int)(300 * 0.272 + 68.1)
	/// = 149. For 1000, integer division truncates toward zero, giving 30 + (-100)/60 = 29. The TDM
	/// command sent here starts the chain, and its reply drives AdjustLasersLoop through
	/// sendNextMessage.
	/// </summary>
	public bool startLaserAdjustment() {
		if(this.comState != 0 || float.IsNaN(this.s2mCalc))
			return false;
		this.comState = 1;
		this.adjustloopstate = 0;
		this.adjustmethodstate = 0;
		this.adjustmethodtimeout = 0;
		this.iX1 = 0;
		this.iX2 = 0;
		this.iSum = 0;
		this.iAdjust = 0;
		this.adjustCount = 0;
		this.tenKvalue = 70;
		this.step = 30 + (900 - (int)this.s2mCalc)/60;
		this.stepbackup = this.step;
		if (this.s2mCalc < 200f) {
			this.iSetting = (int) (this.s2mCalc * 0.6615 - 9.8077);
		} else if (this.s2mCalc >= 200f && this.s2mCalc < 450f) {
			this.iSetting = (int) (this.s2mCalc * 0.272 + 68.1);
		} else {
			this.iSetting = (int) (this.s2mCalc * 0.1075 + 142.125);
		}
		TDM.SetPotValue50k (255);
		return true;
	}
	
	/// <summary>
	/// Cancels adjustment only and reports the lasers as not adjusted.
	/// </summary>
	public bool stopLaserAdjustment() {
		if (this.comState == 1) {
			this.comState = 0;
			TDM.setLaserOff ();
			TDS.setLaserOff ();
			if (this.OnLaserAdjusted != null) {
				this.OnLaserAdjusted (false);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Empties all three points and both sensors' Y offsets, so capture starts again at the first
	/// point. Any exception is logged and reported as false.
	/// </summary>
	public bool remeasure() {
		EvnelioBluetooth.Debugprint ("called remeasure when nextMeasPoint = "+this.nextMeasPoint);
		try {
			this.nextMeasPoint = 0;
			Measurepoints[0].reset();
			Measurepoints[1].reset();
			Measurepoints[2].reset();
			TDM.clearYoffset ();
			TDS.clearYoffset ();
			EvnelioBluetooth.Debugprint ("All measurepoints reset. Returning true.");
			return true;
		}
		catch ( System.Exception e) {
			EvnelioBluetooth.Debugprint ("Exception thrown"+e.Message);
		}
		return false;
	}

	/// <summary>
	/// Refuses while a capture runs, or when either laser has no hit or overflows. Otherwise it
	/// arms sampling with a count used both for the reply countdown and for averaging.
	/// </summary>
	public bool startPointCapture( int samples ) {
		if (this.sampling > 0) {
			EvnelioBluetooth.Debugprint("startPontCapture returning false because sampling > 0. sampling:  "+this.sampling);	
			return false;
		}
		if (!TDM.laserhit || !TDS.laserhit || checkLaserOverflow()) {
			EvnelioBluetooth.Debugprint("startPontCapture returning false because !laserhit. TDS:"+TDS.laserhit+"  TDM:"+TDM.laserhit);
			return false;
		}
		EvnelioBluetooth.Debugprint ("startPontCapture. nextmeaspoint:  " + this.nextMeasPoint);
		this.sampling = samples;
		this.noOfSamples = samples;
		return true;
	}

	/// <summary>
	/// Foot values are the fitted line evaluated at each foot, converted to mils in inch mode.
	/// </summary>
	public string getFoot1Vert() {
		return (this.mm2mils (this.getF1V())).ToString (this.resultformatfoot);
	}
	public string getFoot2Vert() {
		return (this.mm2mils (this.getF2V())).ToString (this.resultformatfoot);
	}
	public string getFoot1Hori() {
		return (this.mm2mils (this.getF1H())).ToString (this.resultformatfoot);
	}
	public string getFoot2Hori() {
		return (this.mm2mils (this.getF2H())).ToString (this.resultformatfoot);
	}
	
	/// <summary>
	/// Angle results are multiplied by 100, and by 10 more in inch mode, before formatting.
	/// </summary>
	public string getVertAngResult()
	{
		return (this.mmR2inchR (this.getVAResult()*100f)).ToString (this.resultformat);
	}
	
	public string getVertOffsResult()
	{
		return (this.mm2mils (this.getVOResult())).ToString (this.resultformat);
	}
	
	public string getHoriAngResult()
	{
		return (this.mmR2inchR (this.getHAResult()*100f)).ToString (this.resultformat);
	}
	
	public string getHoriOffsResult()
	{
		return (this.mm2mils (this.getHOResult())).ToString (this.resultformat);
	}
	
	/// <summary>
	/// Tolerance classes for the fitted vertical and horizontal results and for the live horizontal
	/// values.
	/// </summary>
	public int getVertAngTol(){
		return getAngTol (getVAResult ());
	}

	public int getVertOffsTol(){
		return getOffsTol (getVOResult ());
	}

	public int getHoriAngTol(){
		return getAngTol (getHAResult ());
	}
	
	public int getHoriOffsTol(){
		return getOffsTol (getHOResult());
	}
	
	public int getHoriAngTolAlign(){
		return getAngTol (this.getHoriAlignAngleFloat ());
	}
	
	public int getHoriOffsTolAlign(){
		return getOffsTol (this.getHoriAlignOffsetFloat ());
	}
	
	/// <summary>
	/// Classes the angle after scaling by 100. A magnitude up to 0.08 gives ±1, up to 0.16 gives ±2
	/// and beyond that ±3, with the sign of the value; NaN gives 0. An angle of 0.0012 scales to
	/// 0.12 and gives 2.
	/// </summary>
	private int getAngTol(float value){
		float val = value * 100;
		if (float.IsNaN(val)) { return 0; }
		if (val >= 0) {
			if (val <= (angletol)) { return 1; }
			if (val <= (0.16f)) { return 2; }
			return 3;
		} else {
			if (-val <= (angletol)) { return -1; }
			if (-val <= (0.16f)) { return -2; }
			return -3;
		}
	}
	
	/// <summary>
	/// Same classes for offsets in millimetres, with bounds 0.1 and 0.2: -0.15 gives -2.
	/// </summary>
	private int getOffsTol(float value){
		float val = value;
		if (float.IsNaN(val)) { return 0; }
		if (val >= 0) {
			if (val <= (offsettol)) { return 1; }
			if (val <= (0.20f)) { return 2; }
			return 3;
		} else {
			if (-val <= (offsettol)) { return -1; }
			if (-val <= (0.20f)) { return -2; }
			return -3;
		}
	}
	/// <summary>
	/// Rotation of the point still to be captured. It matches the MR that capturePointNow records,
	/// where the second point may instead be stored as 180.
	/// </summary>
	public int getNextMeasPoint(){
		switch (this.nextMeasPoint) {
		case 0:
			return -90;
		case 1:
			return 0;
		case 2:
			return 90;
		default:
			return 180;
		}
	}
	
	/// <summary>
	/// Shim size for each foot: the magnitude of the vertical foot value, rounded by roundToShim.
	/// </summary>
	public string getShim1()
	{
		return (this.roundToShim (this.mm2mils(this.getF1V()), this.Inch)).ToString (this.shimformat);
	}
	
	public string getShim2()
	{
		return (this.roundToShim (this.mm2mils(this.getF2V()), this.Inch)).ToString (this.shimformat);
	}
	
	public int getShimArrow1()
	{
		return this.getShimArrow (1);
	}
	
	public int getShimArrow2()
	{
		return this.getShimArrow (2);
	}

	/// <summary>
	/// Drops the sign. Inch mode rounds to whole mils. Millimetre mode rounds to hundredths and
	/// then to the nearest 0.05: 0.37 gives val 3.7 with fraction 0.7, so 0.35, and 0.38 gives
	/// fraction 0.8, above 0.75, so 0.4.
	/// </summary>
	private float roundToShim(float value, bool inchsetting){
		if (value < 0) {
			value *= (-1);
		}
		if (inchsetting) {
			return Mathf.Round (value);
		} else {
			float val = Mathf.Round(value*100f)/100f;
			val *= (10);
			float whole = (int)val;
			if(val - whole > 0.75f ){
				return (whole+1f)/10;
			}
			else if(val - whole > 0.25f) {
				return (whole+0.5f)/10;
			}
			else {
				return (whole)/10;
			}
		}
	}

	/// <summary>
	/// Tolerance classes combine as 10 * offset + angle. 11 gives no arrows, 21 gives 2 on both
	/// feet, 30 gives 4 on both, and any other pair gives 4 to the larger foot and 2 to the other.
	/// If both feet are under offsettol, only the larger gets 2. If only the smaller is, it gets 0
	/// and the other gets 4 when a class exceeds 2, otherwise 2.
	/// </summary>
	private int getShimArrow(int foot) {
		int arrow1 = 0;
		int arrow2 = 0;
		// NaN results give class 0, which is how case 30 arises.
		int offsetTolClass = Mathf.Abs(getVertOffsTol ());
		int angleTolClass = Mathf.Abs(getVertAngTol ());
		float foot1value = this.getF1V ();
		float foot2value = this.getF2V ();
		if(Mathf.Abs(foot1value) < Mathf.Abs(foot2value))
		{
			switch (10 * offsetTolClass + angleTolClass)
			{
			case 11:
				arrow1 = 0;
				arrow2 = 0;
				break;
			case 21:
				arrow1 = 2;
				arrow2 = 2;
				break;
			case 30:
				arrow1 = 4;
				arrow2 = 4;
				break;
			default:
				arrow1 = 2;
				arrow2 = 4;
				break;
			}
			if (arrow1 != 0 || arrow2 != 0) {
				if (Mathf.Abs (foot1value) < offsettol && Mathf.Abs (foot2value) < offsettol) {
					arrow1 = 0;
					arrow2 = 2;
				} else if (Mathf.Abs (foot1value) < offsettol || Mathf.Abs (foot2value) < offsettol) {
					arrow1 = 0;
					if (angleTolClass > 2 || offsetTolClass > 2) {
						arrow2 = 4;
					} else {
						arrow2 = 2;
					}
				}
			}
		}
		else
		{
			switch (10 * offsetTolClass + angleTolClass)
			{
			case 11:
				arrow1 = 0;
				arrow2 = 0;
				break;
			case 21:
				arrow1 = 2;
				arrow2 = 2;
				break;
			case 30:
				arrow1 = 4;
				arrow2 = 4;
				break;
			default:
				arrow1 = 4;
				arrow2 = 2;
				break;
			}
			if (arrow1 != 0 || arrow2 != 0) {
				if (Mathf.Abs (foot1value) < offsettol && Mathf.Abs (foot2value) < offsettol) {
					arrow2 = 0;
					arrow1 = 2;
				} else if (Mathf.Abs (foot1value) < offsettol || Mathf.Abs (foot2value) < offsettol) {
					arrow2 = 0;
					if (angleTolClass > 2 || offsetTolClass > 2) {
						arrow1 = 4;
					} else {
						arrow1 = 2;
					}
				}
			}
		}
		// A positive foot value adds 1. Example: foot1 0.05 and foot2 0.3 with classes 2 and 2
		// give 2 and 4. That becomes 0 and 2 because foot1 is under offsettol, then 1 and 3
		// because both are positive. So foot 1 returns -1 and foot 2 returns -2.
		if(foot1value > 0)
		{
			arrow1 += 1;
		}
		if(foot2value > 0)
		{
			arrow2 += 1;
		}
		if(foot == 2)
		{
			arrow1 = arrow2;
		}
		// Odd codes become negative results. Here 4 and 5 return 2 and -2, like 2 and 3, while
		// getAlignArrow keeps them apart as 3 and -3.
		switch(arrow1){
		case 0: 
			return 1;
		case 1:
			return -1;
		case 2:
			return 2;
		case 3:
			return -2;
		case 4:
			return 2;
		case 5:
			return -2;
		default:
			return 0;
		}
	}

	public string getHoriAlignAngle(){
		return getHoriAlignAngle (false);
	}
	/// <summary>
	/// Live values show only when forced, or when both lasers hit and the TDM rotation is within 3
	/// of 0 or of 90, bounds included; otherwise dashes.
	/// </summary>
	public string getHoriAlignAngle(bool force){
		float mr = this.getMR ();
		if (!force && (!TDM.laserhit || !TDS.laserhit || (mr < 87f && mr > 3f) || (mr > 93f || mr < -3f))) {
			return "-----";
		} else
			return mmR2inchR (100f * getHoriAlignAngleFloat ()).ToString (resultformat);
	}
	
	public string getHoriAlignOffset(){
		return getHoriAlignOffset (false);
	}
	public string getHoriAlignOffset(bool force){
		float mr = this.getMR ();
		if (!force && (!TDM.laserhit || !TDS.laserhit || (mr < 87f && mr > 3f) || (mr > 93f || mr < -3f))) {
			return "-----";
		} else
			return (this.mm2mils (getHoriAlignOffsetFloat())).ToString (this.resultformat);
	}
	
	public string getHoriAlignF1(){
		return getHoriAlignF1 (false);
	}
	public string getHoriAlignF1(bool force){
		float mr = this.getMR ();
		if (!force && (!TDM.laserhit || !TDS.laserhit || (mr < 87f && mr > 3f) || (mr > 93f || mr < -3f))) {
			return "-----";
		} else
			return (this.mm2mils (getHoriAlignF1Float())).ToString (this.resultformatfoot);
	}
	
	public string getHoriAlignF2(){
		return getHoriAlignF2 (false);
	}
	public string getHoriAlignF2(bool force){
		float mr = this.getMR ();
		if (!force && (!TDM.laserhit || !TDS.laserhit || (mr < 87f && mr > 3f) || (mr > 93f || mr < -3f))) {
			return "-----";
		} else
			return (this.mm2mils (getHoriAlignF2Float())).ToString (this.resultformatfoot);
	}
	
	public int getAlignArrow1(){
		return this.getAlignArrow (1);
	}
	
	public int getAlignArrow1(bool force){
		return this.getAlignArrow (1,force);
	}
	
	public int getAlignArrow2(){
		return this.getAlignArrow (2);
	}
	
	public int getAlignArrow2(bool force){
		return this.getAlignArrow (2,force);
	}
	
	private int getAlignArrow(int foot)
	{
		return getAlignArrow (foot, false);
	}
	
	/// <summary>
	/// Unlike the string getters, force skips only the rotation check, and a missing laser hit
	/// always returns 0. The rest follows getShimArrow but uses the live horizontal values.
	/// </summary>
	private int getAlignArrow(int foot, bool force)
	{
		int arrow1 = 0;
		int arrow2 = 0;
		float mr = this.getMR ();
		if (!TDM.laserhit || !TDS.laserhit || (!force && ((mr < 87f && mr > 3f) || (mr > 93f || mr < -3f)))) {
			return 0;
		} else {
			int offsetTolClass = Mathf.Abs (getHoriOffsTolAlign());
			int angleTolClass = Mathf.Abs (getHoriAngTolAlign());
			float foot1value = this.getHoriAlignF1Float ();
			float foot2value = this.getHoriAlignF2Float ();
			if (Mathf.Abs (foot1value) < Mathf.Abs (foot2value)) {
				switch (10 * offsetTolClass + angleTolClass) {
				case 11:
					arrow1 = 0;
					arrow2 = 0;
					break;
				case 21:
					arrow1 = 2;
					arrow2 = 2;
					break;
				case 30:
					arrow1 = 4;
					arrow2 = 4;
					break;
				default:
					arrow1 = 2;
					arrow2 = 4;
					break;
				}
				if (arrow1 != 0 || arrow2 != 0) {
					if (Mathf.Abs (foot1value) < offsettol && Mathf.Abs (foot2value) < offsettol) {
						arrow1 = 0;
						arrow2 = 2;
					} else if (Mathf.Abs (foot1value) < offsettol || Mathf.Abs (foot2value) < offsettol) {
						arrow1 = 0;
						if (angleTolClass > 2 || offsetTolClass > 2) {
							arrow2 = 4;
						} else {
							arrow2 = 2;
						}
					}
				}
			} else {
				switch (10 * offsetTolClass + angleTolClass) {
				case 11:
					arrow1 = 0;
					arrow2 = 0;
					break;
				case 21:
					arrow1 = 2;
					arrow2 = 2;
					break;
				case 30:
					arrow1 = 4;
					arrow2 = 4;
					break;
				default:
					arrow1 = 4;
					arrow2 = 2;
					break;
				}
				if (arrow1 != 0 || arrow2 != 0) {
					if (Mathf.Abs (foot1value) < offsettol && Mathf.Abs (foot2value) < offsettol) {
						arrow2 = 0;
						arrow1 = 2;
					} else if (Mathf.Abs (foot1value) < offsettol || Mathf.Abs (foot2value) < offsettol) {
						arrow2 = 0;
						if (angleTolClass > 2 || offsetTolClass > 2) {
							arrow1 = 4;
						} else {
							arrow1 = 2;
						}
					}
				}
			}
			if (foot1value > 0) {
				arrow1 += 1;
			}
			if (foot2value > 0) {
				arrow2 += 1;
			}
			if (foot == 2) {
				arrow1 = arrow2;
			}
			switch (arrow1) {
			case 0: 
				return 1;
			case 1:
				return -1;
			case 2:
				return 2;
			case 3:
				return -2;
			case 4:
				return 3;
			case 5:
				return -3;
			default:
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Algebraically this is getHAResult plus the change in TDM minus TDS since the third point,
	/// divided by s2mCalc. It updates the stored horizontal angle from live three-sample averages.
	/// </summary>
	private float getHoriAlignAngleFloat() {
		return(this.TDM.getAverageYraw (3) - TDS.getAverageYraw (3)) / this.s2mCalc - (Measurepoints [2].MY - Measurepoints [2].SY - this.getHAResult() * this.s2mCalc) / this.s2mCalc;
	}
	
	/// <summary>
	/// Likewise, getHOResult plus the TDM change since the third point, minus the angle change
	/// times c2mCalc.
	/// </summary>
	private float getHoriAlignOffsetFloat() {
		return (this.TDM.getAverageYraw (3) - this.getHoriAlignAngleFloat() * this.c2mCalc - this.Measurepoints [2].MY + (getHOResult() + getHAResult() * c2mCalc));
	}
	
	/// <summary>
	/// With c2mCalc 100, m2fCalc 200 and f2fCalc 400, foot 1 is offset + angle * 300 and foot 2 is
	/// offset + angle * 700.
	/// </summary>
	private float getHoriAlignF1Float() {
		float sum1 = this.c2mCalc - ROD_SENSOR_OFFSET + (this.m2fCalc + ROD_SENSOR_OFFSET);
		return getHoriAlignOffsetFloat () + getHoriAlignAngleFloat () * sum1;
	}
	
	private float getHoriAlignF2Float() {
		float sum2 = this.c2mCalc - ROD_SENSOR_OFFSET + (this.m2fCalc + ROD_SENSOR_OFFSET) + this.f2fCalc;
		return getHoriAlignOffsetFloat () + getHoriAlignAngleFloat () * sum2;
	}

	/// <summary>
	/// Sends one command per reply. Steps 0 to 6 set the pots, switch TDS on and TDM off, and read
	/// both lin tables. Step 7 repeats AdjustLaser(1) until it succeeds and then turns TDM on. Step
	/// 8 turns TDS off and reloads the working values. Step 9 repeats AdjustLaser(2). Returns 1 to
	/// stay in adjustment and 0 to go idle.
	/// </summary>
	private int AdjustLasersLoop() {
		EvnelioBluetooth.Debugprint("JR LaserDials adjustloop: "+this.adjustloopstate);
		switch (this.adjustloopstate) {
			case 0: 
			TDM.SetPotValue10k(99);
				this.adjustloopstate++;
				break;
			case 1:
			TDS.SetPotValue50k(255);
			this.adjustloopstate++;
				break;
			case 2:
			TDS.SetPotValue10k(99);
			this.adjustloopstate++;
			break;
			case 3:
			TDS.setLaserOn();
			this.adjustloopstate++;
				break;
			case 4:
			TDM.setLaserOff();
			this.adjustloopstate++;
				break;
			case 5:
			TDM.readLinTable();
			this.adjustloopstate++;
				break;
			case 6:
			TDS.readLinTable();
			this.adjustloopstate++;
				break;
			case 7:
			int result = this.AdjustLaser(1);
			if(result == 1){
				this.adjustloopstate++;
				TDM.setLaserOn();
			}
			else if(result == -1){
				EvnelioBluetooth.Debugprint("!!!!!!!!!adjust timeout in adjustloopstate "+this.adjustloopstate);
				if(this.OnLaserAdjusted != null){
					this.OnLaserAdjusted(false);
				}
				// On a timeout adjustloopstate stays at 7 or 9, so sendNextMessage does not report
				// success.
				return 0;
			}
				break;
			// Same start values as startLaserAdjustment, now for the second unit.
			case 8: 
				TDS.setLaserOff();
				this.adjustloopstate++;
				this.adjustmethodstate = 0;
				this.adjustmethodtimeout = 0;
				this.iX1 = 0;
				this.iX2 = 0;
				this.iSum = 0;
				this.iAdjust = 0;
				this.adjustCount = 0;
				this.tenKvalue = 70;
				this.step = 30 + (900 - (int)this.s2mCalc)/60;
				this.stepbackup = this.step;
				if (this.s2mCalc < 200f) {
					this.iSetting = (int) (this.s2mCalc * 0.6615 - 9.8077);
				} else if (this.s2mCalc >= 200f && this.s2mCalc < 450f) {
					this.iSetting = (int) (this.s2mCalc * 0.272 + 68.1);
				} else {
					this.iSetting = (int) (this.s2mCalc * 0.1075 + 142.125);
				}
				break;
			case 9:
			result = this.AdjustLaser(2);
			if(result == 1){
				this.adjustloopstate++;
				// Reaching 10 with a 0 return is what sendNextMessage reports as
				// OnLaserAdjusted(true).
				return 0;
			}
			else if(result == -1){
				EvnelioBluetooth.Debugprint("adjust timeout in adjustloopstate "+this.adjustloopstate);
				if(this.OnLaserAdjusted != null){
					this.OnLaserAdjusted(false);
				}
				return 0;
			}
				break;
			default: 
				if (this.OnLaserAdjusted != null) {
						this.OnLaserAdjusted (false);
				}
				return 0;
			}
		return 1;
	}

	/// <summary>
	/// Runs one command per reply through ten steps: R on both, TDM off and TDS on, TDM Y and both
	/// R, TDS off and TDM on, then TDS Y. Each step also pushes the watchdog deadline 15 seconds
	/// ahead.
	/// </summary>
	private void sensorLoop() {
		this.timeout = System.DateTime.Now.AddSeconds (15);
			switch (this.sensorLoopstate++) {
			case 1: 
				// Battery reads replace the R reads every eleventh cycle. Case 1 passes when
				// battcount reaches 10, then repeats itself to send the R read with battcount 11.
				// Case 2 then sees battcount above 10, reads the TDS battery, repeats and resets
				// battcount to 0.
				if (this.battcount++ == 10) {
					TDM.measureBatt ();
					this.sensorLoopstate--;
				} else {
					TDM.measureR ();
				}
				break;
			case 2: 
				if (this.battcount > 10) {
					TDS.measureBatt ();
					this.sensorLoopstate--;
					this.battcount = 0;
				} else {
					TDS.measureR ();
				}
				break;
			case 3:
				TDM.setLaserOff ();
				break;
			case 4:
				TDS.setLaserOn();
				break;
			case 5:
				TDM.measureY ();
				break;
			case 6:
				TDM.measureR ();
				break;
			case 7:
				TDS.measureR();
				break;
			case 8:
				TDS.setLaserOff ();
				break;
			case 9:
				TDM.setLaserOn ();
				break;
			case 10:
				TDS.measureY ();
				this.sensorLoopstate = 1;
				break;
			default: 
				this.sensorLoopstate = 1;
				break;
			}
	}
	
	/// <summary>
	/// Same ten steps as sensorLoop, but it leaves the watchdog deadline unchanged.
	/// </summary>
	private void OriginalsensorLoop() {
		switch (this.sensorLoopstate++) {
		case 1: 
			if (this.battcount++ == 10) {
				TDM.measureBatt ();
				this.sensorLoopstate--;
			} else {
				TDM.measureR ();
			}
			break;
		case 2: 
			if (this.battcount > 10) {
				TDS.measureBatt ();
				this.sensorLoopstate--;
				this.battcount = 0;
			} else {
				TDS.measureR ();
			}
			break;
		case 3:
			TDM.setLaserOff ();
			break;
		case 4:
			TDS.setLaserOn();
			break;
		case 5:
			TDM.measureY ();
			break;
		case 6:
			TDM.measureR ();
			break;
		case 7:
			TDS.measureR();
			break;
		case 8:
			TDS.setLaserOff ();
			break;
		case 9:
			TDM.setLaserOn ();
			break;
		case 10:
			TDS.measureY ();
			this.sensorLoopstate = 1;
			break;
		default: 
			this.sensorLoopstate = 1;
			break;
		}
	}

	

	/// <summary>
	/// Does nothing unless both sensors are connected. comState takes the result of the adjustment
	/// and startup loops, so those loops can end themselves. Returns true when a loop ran.
	/// </summary>
	private bool sendNextMessage() {
		if (sensorsConnected()) {
		switch (comState) {
			case 1:
			comState = this.AdjustLasersLoop();
			if (comState == 0 && this.adjustloopstate == 10 && this.OnLaserAdjusted != null) {
				this.OnLaserAdjusted (true);
			}
			return true;
			case 2:
			this.sensorLoop ();
			return true;
		case 3:
			this.comState = this.sensorStartupLoop ();
			return true;
		default: 
				break;
			}
		}
		return false;
	}

	/// <summary>
	/// Sends six startup commands, one per reply: battery reads, then pot settings on TDM and TDS.
	/// Returns 3 to continue and 2 after the last, so the measurement cycle follows. Once started,
	/// it only sends a TDM R read and moves on.
	/// </summary>
	private int sensorStartupLoop() {
		this.timeout = System.DateTime.Now.AddSeconds (15);
		EvnelioBluetooth.Debugprint ("JR LaserDials sensorStartupLoop");
		if (this.sensorsStarted) {
			TDM.measureR();
			return 2;
		}
		else {
			switch(this.startsensorsloopstate){
			case 0:
				EvnelioBluetooth.Debugprint("Getting battery M");
				this.TDM.measureBatt();
				this.startsensorsloopstate++;
				break;
			case 1:
				EvnelioBluetooth.Debugprint("Getting battery S");
				this.TDS.measureBatt();
				this.startsensorsloopstate++;
				break;
			case 2:
				EvnelioBluetooth.Debugprint("Setting M50k");
				TDM.SetPotValue50k(255) ;
				this.startsensorsloopstate++;
				break;
			case 3:
				EvnelioBluetooth.Debugprint("Setting M10k");
				TDM.SetPotValue10k(99);
				this.startsensorsloopstate++;
				break;
			case 4:
				EvnelioBluetooth.Debugprint("Setting S50k");
				TDS.SetPotValue50k(255);
				this.startsensorsloopstate++;
				break;
			case 5:
				EvnelioBluetooth.Debugprint("Setting S10k");
				TDS.SetPotValue10k(99);
				this.sensorsStarted = true;
				this.startsensorsloopstate++;
				return 2;
			default:
				TDM.measureR();
				return 2;
			}
			return 3;
		}
	}

	/// <summary>
	/// Tunes one unit's pots against readings from the other: unit 1 sets TDS pots and reads TDM,
	/// and unit 2 does the reverse. The sub-steps are 3 read and judge, 0 compute, 1 send the 50k
	/// value, 2 request Y. Because the ifs run in sequence, a call starting at 3 also computes and
	/// sends. Returns 1 on success, -1 on timeout and 0 while working.
	/// </summary>
	private int AdjustLaser(int iEnhet) {
		EvnelioBluetooth.Debugprint("ABCDE enhet:"+ iEnhet + ",timeout:" + this.adjustmethodtimeout +",iSum:" + this.iSum + ",adjmetstate:" + this.adjustmethodstate + ",step:" + this.step);
		// The counter is checked before it grows, so the 102nd call fails.
		if (this.adjustmethodtimeout++ > 100) {
		    return -1;
		}
		if (this.adjustmethodstate == 3) {
			this.adjustmethodstate = 0;
			if (iEnhet == 1) {
				iX1 = TDM.iX1;
				iX2 = TDM.iX2;
			} else {
				iX1 = TDS.iX1;
				iX2 = TDS.iX2;
			}
			// After more than four adjustments, step is measured again as the change in iSum per
			// unit of iAdjust, and never drops below the starting step.
			if (adjustCount > 4) {
				step = (int) ((iX1 + iX2 - iSum) / iAdjust);
				if(this.step < this.stepbackup)
					this.step = this.stepbackup;
			}
			iSum = iX1 + iX2;
			EvnelioBluetooth.Debugprint("ABCDE  enhet:" + iEnhet + ", iSum: " + iSum);
			// Success needs iSum strictly inside the current band, 1820 to 2020 at first.
			if (iSum > lowerAdjustLimit && iSum < upperAdjustLimit) {
				EvnelioBluetooth.Debugprint("ABCDE enhet:" + iEnhet + " *iSum ok: " + iSum + " ****************");
				if(iEnhet == 1) {
					TDS.laseradjusted = true;
				}
				else {
					TDM.laseradjusted = true;
				}
				return 1;
			}
			// The next change is iDiff / step, at least 1 in magnitude. With iSum 1800 and step
			// 40, iAdjust is 3. With iSum 1500 it is 10.5, which adds 10 because of the int cast.
			iDiff = 1920 - iSum;
			iAdjust = (float) iDiff / this.step;
			if(iAdjust < 1f & iAdjust > -1f) {
				if(iAdjust >= 0f){
					iAdjust = 1f;
				}
				else{
					iAdjust = -1f;
				}
			}
		}
		
		// As calls accumulate, the change is cut to ±1 and the band widens. After 20 calls it is
		// still 1820 to 2020, after 40 it is 1650 to 2250, and after 60 it is 1500 to 2400.
		if (this.adjustmethodstate == 0) {
			this.adjustmethodstate++;
			if(this.adjustmethodtimeout > 60){
				if(iAdjust >= 0f){
					iAdjust = 1f;
				}
				else
					iAdjust = -1f;
				this.lowerAdjustLimit = 1500;
				this.upperAdjustLimit = 2400;
			}
			else if (this.adjustmethodtimeout > 40){
				if(iAdjust >= 0f){
					iAdjust = 1f;
				}
				else
					iAdjust = -1f;
				this.lowerAdjustLimit = 1650;
				this.upperAdjustLimit = 2250;
			}
			else if (this.adjustmethodtimeout > 20){
				if(iAdjust >= 0f){
					iAdjust = 1f;
				}
				else
					iAdjust = -1f;
				this.lowerAdjustLimit = 1820;
				this.upperAdjustLimit = 2020;
			}
			else{
				this.lowerAdjustLimit = 1820;
				this.upperAdjustLimit = 2020;
			}
			
			// A sum above 6000 halves the setting instead of stepping it, and does not count as an
			// adjustment.
			if(iSum > 6000) {
				iSetting = iSetting / 2 ;
			} else {
				iSetting = iSetting + (int) iAdjust;
				adjustCount++;
			}
			// Past 255, the 10k pot is raised to 99 once and the 50k value restarts at 230; if the
			// 10k pot is already 99, the value is held at 255. Below 0, both go to 0. These
			// branches reset step and count. When they send a 10k command, they return, and the
			// 50k value goes out on the next reply.
			if(iSetting > 255) {
				step = stepbackup;
				adjustCount = 0;
				if(tenKvalue == 99) {
					iSetting = 255 ;
				} else {
					iSetting = 230 ;
					tenKvalue = 99;
					if(iEnhet == 1) {
						TDS.SetPotValue10k(tenKvalue);
						EvnelioBluetooth.Debugprint("ABCDE TDS 10k = " + tenKvalue);
					}
					else {
						TDM.SetPotValue10k(tenKvalue);
						EvnelioBluetooth.Debugprint("ABCDE TDM 10k = " + tenKvalue);
					}
					return 0;
				}
			} else if(iSetting < 0) {
				step = stepbackup;
				adjustCount = 0;
				iSetting = 0;
				tenKvalue = 0;
				if(iEnhet == 1) {
					TDS.SetPotValue10k(tenKvalue);
					EvnelioBluetooth.Debugprint("ABCDE TDSx 10k = " + tenKvalue);
				}
				else {
					TDM.SetPotValue10k(tenKvalue);
					EvnelioBluetooth.Debugprint("ABCDE TDMx 10k = " + tenKvalue);
				}
				return 0;
			}
		}
		if (this.adjustmethodstate == 1) {
			this.adjustmethodstate++;
			if(iEnhet == 1) {
				TDS.SetPotValue50k(iSetting);
				EvnelioBluetooth.Debugprint("ABCDE TDS 50k = " + iSetting);
			} else {
				TDM.SetPotValue50k(iSetting);
				EvnelioBluetooth.Debugprint("ABCDE TDM 50k = " + iSetting);
			}
			return 0;
		}
		if (this.adjustmethodstate == 2) {
			this.adjustmethodstate++;
			if(iEnhet == 1) {
				TDM.measureY();
			} else {
				TDS.measureY();
			}
			return 0;
		}
		return 0;
	}

	/// <summary>
	/// Extends the fitted line to each foot. The distances reduce to c2mCalc + m2fCalc for foot 1,
	/// and that plus f2fCalc for foot 2.
	/// </summary>
	private float getF1V()
	{
		return getVOResult () + getVAResult () * (this.c2mCalc - ROD_SENSOR_OFFSET + (this.m2fCalc + ROD_SENSOR_OFFSET));
	}
	private float getF2V()
	{
		return getVOResult () + getVAResult () * (this.c2mCalc - ROD_SENSOR_OFFSET + (this.m2fCalc + ROD_SENSOR_OFFSET) + this.f2fCalc);
	}
	private float getF1H()
	{
		return getHOResult () + getHAResult () * (this.c2mCalc - ROD_SENSOR_OFFSET + (this.m2fCalc + ROD_SENSOR_OFFSET));
	}
	private float getF2H()
	{
		return getHOResult () + getHAResult () * (this.c2mCalc - ROD_SENSOR_OFFSET + (this.m2fCalc + ROD_SENSOR_OFFSET) + this.f2fCalc);
	}
	
	/// <summary>
	/// Three-point fit, with rotations in degrees divided by Rad2Deg to get radians and d = MY -
	/// SY. The numerator is minus the cyclic sum of d_i (sin θ_j - sin θ_k). The divisor is
	/// (s2mCalc - 16) times sin(θ0-θ1) + sin(θ1-θ2) + sin(θ2-θ0). For -90, 0 and 90 that sum is -2,
	/// giving (2 d1 - d0 - d2) / (2 (s2mCalc - 16)). Equal rotations make the divisor zero.
	/// </summary>
	private float getVAResult()
	{
		return - (((this.Measurepoints [0].MY - this.Measurepoints [0].SY) * (Mathf.Sin (this.Measurepoints [1].MR / Mathf.Rad2Deg) - Mathf.Sin (this.Measurepoints [2].MR / Mathf.Rad2Deg))
			+ (this.Measurepoints [1].MY - this.Measurepoints [1].SY) * (Mathf.Sin (this.Measurepoints [2].MR / Mathf.Rad2Deg) - Mathf.Sin (this.Measurepoints [0].MR / Mathf.Rad2Deg))
			+ (this.Measurepoints [2].MY - this.Measurepoints [2].SY) * (Mathf.Sin (this.Measurepoints [0].MR / Mathf.Rad2Deg) - Mathf.Sin (this.Measurepoints [1].MR / Mathf.Rad2Deg))) /
			((this.s2mCalc - 16f) * (Mathf.Sin ((this.Measurepoints [0].MR - this.Measurepoints [1].MR) / Mathf.Rad2Deg)
			 + Mathf.Sin ((this.Measurepoints [1].MR - this.Measurepoints [2].MR) / Mathf.Rad2Deg) + Mathf.Sin ((this.Measurepoints [2].MR - this.Measurepoints [0].MR) / Mathf.Rad2Deg))));
	}
	/// <summary>
	/// Same fit on MY alone, minus the angle carried over c2mCalc - 8. For -90, 0 and 90 it is (2
	/// MY1 - MY0 - MY2) / 2 - angle * (c2mCalc - 8).
	/// </summary>
	private float getVOResult()
	{
		return -getVAResult () * (this.c2mCalc - ROD_SENSOR_OFFSET) - (this.Measurepoints [0].MY * (Mathf.Sin (this.Measurepoints [1].MR / Mathf.Rad2Deg) - Mathf.Sin (this.Measurepoints [2].MR / Mathf.Rad2Deg))
			+ this.Measurepoints [1].MY * (Mathf.Sin (this.Measurepoints [2].MR / Mathf.Rad2Deg) - Mathf.Sin (this.Measurepoints [0].MR / Mathf.Rad2Deg))
			+ this.Measurepoints [2].MY * (Mathf.Sin (this.Measurepoints [0].MR / Mathf.Rad2Deg) - Mathf.Sin (this.Measurepoints [1].MR / Mathf.Rad2Deg))) /
			(Mathf.Sin ((this.Measurepoints [0].MR - this.Measurepoints [1].MR) / Mathf.Rad2Deg)
			 + Mathf.Sin ((this.Measurepoints [1].MR - this.Measurepoints [2].MR) / Mathf.Rad2Deg) + Mathf.Sin ((this.Measurepoints [2].MR - this.Measurepoints [0].MR) / Mathf.Rad2Deg));
	}
	/// <summary>
	/// Uses cosines in the numerator. For -90, 0 and 90 it reduces to (d2 - d0) / (2 (s2mCalc -
	/// 16)).
	/// </summary>
	private float getHAResult()
	{
		return ((this.Measurepoints [0].MY - this.Measurepoints [0].SY) * (Mathf.Cos (this.Measurepoints [1].MR / Mathf.Rad2Deg) - Mathf.Cos (this.Measurepoints [2].MR / Mathf.Rad2Deg))
			+ (this.Measurepoints [1].MY - this.Measurepoints [1].SY) * (Mathf.Cos (this.Measurepoints [2].MR / Mathf.Rad2Deg) - Mathf.Cos (this.Measurepoints [0].MR / Mathf.Rad2Deg))
			+ (this.Measurepoints [2].MY - this.Measurepoints [2].SY) * (Mathf.Cos (this.Measurepoints [0].MR / Mathf.Rad2Deg) - Mathf.Cos (this.Measurepoints [1].MR / Mathf.Rad2Deg))) /
			((this.s2mCalc - 16f) * (Mathf.Sin ((this.Measurepoints [0].MR - this.Measurepoints [1].MR) / Mathf.Rad2Deg)
			 + Mathf.Sin ((this.Measurepoints [1].MR - this.Measurepoints [2].MR) / Mathf.Rad2Deg) + Mathf.Sin ((this.Measurepoints [2].MR - this.Measurepoints [0].MR) / Mathf.Rad2Deg)));
	}
	/// <summary>
	/// For -90, 0 and 90 it is (MY2 - MY0) / 2 - angle * (c2mCalc - 8).
	/// </summary>
	private float getHOResult()
	{
		return -getHAResult () * (this.c2mCalc - ROD_SENSOR_OFFSET) + (this.Measurepoints [0].MY * (Mathf.Cos (this.Measurepoints [1].MR / Mathf.Rad2Deg) - Mathf.Cos (this.Measurepoints [2].MR / Mathf.Rad2Deg))
			+ this.Measurepoints [1].MY * (Mathf.Cos (this.Measurepoints [2].MR / Mathf.Rad2Deg) - Mathf.Cos (this.Measurepoints [0].MR / Mathf.Rad2Deg))
			+ this.Measurepoints [2].MY * (Mathf.Cos (this.Measurepoints [0].MR / Mathf.Rad2Deg) - Mathf.Cos (this.Measurepoints [1].MR / Mathf.Rad2Deg))) /
			(Mathf.Sin ((this.Measurepoints [0].MR - this.Measurepoints [1].MR) / Mathf.Rad2Deg)
			 + Mathf.Sin ((this.Measurepoints [1].MR - this.Measurepoints [2].MR) / Mathf.Rad2Deg) + Mathf.Sin ((this.Measurepoints [2].MR - this.Measurepoints [0].MR) / Mathf.Rad2Deg));
	}

	/// <summary>
	/// Registers with the plugin under this object's name, sets the LASERDIAL filter and returns
	/// true.
	/// </summary>
	private bool initCommunication (string name) {
		EvnelioBluetooth.isLaserKit = true;
		EvnelioBluetooth.Debugprint("JR setup callback: "+name);
		EvnelioBluetooth.createBTInstance (name);
		string[] filter = new string[1];
		filter [0] = "LASERDIAL";
		EvnelioBluetooth.setBtUnitFilter (filter);
		return true;
	}

	/// <summary>
	/// Averages the last noOfSamples Y readings of both sensors and stamps the rotation from
	/// nextMeasPoint, which the caller has already advanced. 1 gives -90 and then sets Y offsets on
	/// both sensors. 2 gives 180 when TDM reads beyond ±90, otherwise 0. 3 gives 90. Any other
	/// value leaves MR and SR NaN.
	/// </summary>
	private LaserDials.HSAMeasurepoint capturePointNow()
	{
		LaserDials.HSAMeasurepoint measurementTemp = new LaserDials.HSAMeasurepoint ();
		measurementTemp.MY = TDM.getAverageYraw (noOfSamples);
		measurementTemp.SY = TDS.getAverageYraw (noOfSamples);
		switch (this.nextMeasPoint) {
		case 1:
			measurementTemp.MR = -90;
			measurementTemp.SR = -90;
			TDM.setYoffset ();
			TDS.setYoffset ();
			break;
		case 2:
			if(TDM.getR() > 90 || TDM.getR() < -90){
				measurementTemp.MR = 180;
				measurementTemp.SR = 180;
			}
			else{
				measurementTemp.MR = 0;
				measurementTemp.SR = 0;
			}
			break;
		case 3:
			measurementTemp.MR = 90;
			measurementTemp.SR = 90;
			break;
		default:
			EvnelioBluetooth.Debugprint("fel nextpoint: "+this.nextMeasPoint);
			break;
		}
		EvnelioBluetooth.Debugprint("JR point: "+this.nextMeasPoint+", SY: "+measurementTemp.SY+", SR: "+measurementTemp.SR+", MY: "+measurementTemp.MY+", MR: "+measurementTemp.MR);
		return measurementTemp;
	}

	private void Awake() {
		EvnelioBluetooth.Debugprint ("JR LaserDials application awake");
	}

	/// <summary>
	/// Teardown, quit and disable all stop adjustment and the sensor loop, which switches the
	/// lasers off when a loop was running.
	/// </summary>
	private void OnDestroy () {
		EvnelioBluetooth.Debugprint ("JR LaserDials application destroy()");
		this.stopLaserAdjustment ();
		this.stopSensorLoop ();
	}

	/// <summary>
	/// On pause, measuring is saved before the loops stop. On resume, automatic connection restarts
	/// if Bluetooth was ever enabled, and measurement restarts if it was on.
	/// </summary>
	void OnApplicationPause ( bool pauseStatus )
	{
		if (pauseStatus) {
			EvnelioBluetooth.Debugprint("JR LaserDials application pause");
			stateHolderForMeasuringBoolean = measuring;
			this.stopLaserAdjustment ();
			this.stopSensorLoop ();
		
		} else {
			EvnelioBluetooth.Debugprint("JR LaserDials application resume");
			if(bluetoothavailable){
				this.autoconnectSensors();
			}
			if (stateHolderForMeasuringBoolean) {
				startSensorLoop();
			}
		}
	}

	void OnApplicationQuit () {
		EvnelioBluetooth.Debugprint ("JR LaserDials application quit()");
		this.stopLaserAdjustment ();
		this.stopSensorLoop ();
	}

	void OnDisable() {
		EvnelioBluetooth.Debugprint ("JR LaserDials application disable()");
		this.stopLaserAdjustment ();
		this.stopSensorLoop ();
	}
	
	/// <summary>
	/// Registers with the plugin; Bluetooth state messages then arrive through rxHandler.
	/// </summary>
	private void Start() {
		EvnelioBluetooth.Debugprint ("JR Start() LaserDials ");
		this.initCommunication (this.name);
	}
	
	/// <summary>
	/// Waits 10 seconds after the watchdog gives up, then starts the loop again from idle.
	/// </summary>
	private IEnumerator restartSensorLoop(){
		EvnelioBluetooth.Debugprint ("TIMEOUT!!!!! Entering restartSensorLoop");
		yield return new WaitForSeconds (10);
		this.startSensorLoop ();
	}

	/// <summary>
	/// Watchdog for comState 2 and 3 only. When the deadline passes it clears both pending flags.
	/// In the measurement cycle it steps sensorLoopstate back so the unanswered command is sent
	/// again. The fifth expiry since the last restart stops the loop and restarts it after 10
	/// seconds.
	/// </summary>
	private void Update()
	{
		if (this.comState > 1 && this.comState < 4 && System.DateTime.Now > this.timeout) {
			EvnelioBluetooth.Debugprint ("TIMEOUT!!!!!!!!!!!!!");
			this.TDM.waitingforresponse = false;
			this.TDS.waitingforresponse = false;
			if(this.comState == 2){
				if (this.timeoutcounter++ > 3) {
					this.stopSensorLoop ();
					this.timeoutcounter = 0;
					StartCoroutine(restartSensorLoop());
				} else {
					EvnelioBluetooth.Debugprint ("TIMEOUT!!!!! Resending");
					// sensorLoop has already advanced the step, so one step back resends it. A
					// value of 1 means step 10 ran last, so 10 is resent.
					if (this.sensorLoopstate > 0) {
						if (this.sensorLoopstate < 2) {
							this.sensorLoopstate = 10;
						} else {
							this.sensorLoopstate--;
						}
					}
				}
			}
			this.sendNextMessage ();
		}
	}
	
	/// <summary>
	/// One captured point: the averaged Y and recorded rotation for both sensors, NaN until set.
	/// </summary>
	private class HSAMeasurepoint {
		public float MY = float.NaN;
		public float MR = float.NaN;
		public float SY = float.NaN;
		public float SR = float.NaN;
		public HSAMeasurepoint() {
			EvnelioBluetooth.Debugprint("HSAMeasurepoint constructor");
			this.MY = float.NaN;
			this.MR = float.NaN;
			this.SY = float.NaN;
			this.SR = float.NaN;
		}
		public void reset() {
			this.MY = float.NaN;
			this.MR = float.NaN;
			this.SY = float.NaN;
			this.SR = float.NaN;
		}
	}
}
