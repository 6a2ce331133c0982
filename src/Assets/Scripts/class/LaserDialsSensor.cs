using UnityEngine;
using System;

/// <summary>
/// Base for laser dial sensors: commands go out through Sensor.sendCommand and replies are parsed
/// in rxHandler. Only one request can be pending, because sendCommand refuses while
/// waitingforresponse is set.
/// </summary>
public class LaserDialsSensor : Sensor
{	//base class for all laserdials sensors. At this stage SensLightBlue, SensLightRed, SensPro, SensSmart and SensCross
	private struct Samples
	{
		public float value;
		public bool valid;
	}
	private const int disconnected = 0;
	private const int bonding = 1;
	private const int connecting = 2;
	private const int isconnected = 3;
	private const int disconnecting = 4;
	private const int unbonding = 5;
	public float Yoffset; 
	public float Roffset;
	public Int16 iX1;			//value of Z1.raw, dark part
	public Int16 iX2;			//value of Z2.raw, light part
	public bool laseradjusted;	//laser on the marker, set true if Z-sensor read at least once
	public bool laserhit;		//set true if Z-sensor read at least once ok
	public bool laserOverflow;	//if the laser is adjusted too high (eg pointed towards roof of the building) set true, normally always false
	private float Yval;//value of the last Y-sensor reading
	private float Rval;		//value of the last angle sensor reading
	private float Rraw;
	public bool charging;		//true if the snesor is charging
    public bool batterywarning;	//low battery warning
	/// <summary>
	/// History of Y readings with the newest at index 0. Every parsed Y reply shifts all 22 entries
	/// down one place, so the oldest is dropped.
	/// </summary>
	LaserDialsSensor.Samples[] Yraw = new LaserDialsSensor.Samples[22];
	/// <summary>
	/// Filled from the Y.CALIBFACTORS reply. Only indexes 0 to 37 are ever written, so 38 and 39
	/// stay 0.
	/// </summary>
	Int16 [] Linjarisering = new Int16[40];
	                    
			

    public LaserDialsSensor(string sensortype) {
		sensorAddress = sensortype;
		for (int ix = 0; ix < Yraw.Length; ix++) {
			Yraw [ix].valid = false;
		}
     }

	public float getY() {				//returns value of Y sensor
		return Yval;
	}

	public void setYoffset() {
		Yoffset = Yval;
	}

	public void clearYoffset() {
		Yoffset = 0f;
	}

    public float getR()
    {				//returns value of angle sensor motor rotations since last Zero
		return Rval;
	}

	private float mm2mils (float mm) {
		return (1000 * mm / 25.4f);
	}

	public string getYdisp(bool inch) {			//get value of Y sensor + or - offset as a string with two decimals. (20.32)
		// Yval is NaN when the last Y reply held no valid reading.
		if (float.IsNaN(Yval)) return "-----";
		// Mils are mm * 1000 / 25.4, so 0.254 mm shows as "+10.0". The third format section makes
		// zero show with a plus sign.
		if (inch) {
			if (this.sensorAddress == "1") {								//values "upside-down" for sensor 1 (scaleY -1 ) 
				return mm2mils (-(Yval - Yoffset)).ToString ("+0.0;-0.0;+0.0");
			} else {
				return mm2mils (Yval - Yoffset).ToString ("+0.0;-0.0;+0.0");
			}
		} else {
			if (this.sensorAddress == "1") {								//values "upside-down" for sensor 1 (scaleY -1 ) 
				return (-(Yval - Yoffset)).ToString ("+0.00;-0.00;+0.00");
			} else {
				return (Yval - Yoffset).ToString ("+0.00;-0.00;+0.00");
			}
		}
		
	}

	public string getRdisp()										//returns displayfomat of R sensor reading
	{
		if (float.IsNaN(Rval)) return "-----";
		return Rval.ToString ("000.00");
	}

		/// <summary>
		/// Averages the first count entries, which are the newest. If none of them is valid, or
		/// count is 0 or less, 0f/0 gives NaN.
		/// </summary>
		public float getAverageYraw (int count) {						//gets average value of Y sensor readings , if readings are too old they may not be accurate
			int readings = 0;
		int ix = 0;													//starts  from index 0, so first count samples are taken to the average
			float valuesum = 0;
			while (ix < count) {									//if list is too short gather what we got
				if (ix >= Yraw.Length)
					break;
			if (!float.IsNaN(Yraw [ix].value) && Yraw [ix].valid) {						//only valid readings
					valuesum += Yraw [ix].value;
					readings++;
				}
				ix++;
			}

			valuesum /= readings;
			return valuesum;
		}

	public bool measureR() {							//Send srtring to measure R angle sensor motor rotations since last Zero
		return sendCommand ("G(R.RAW)");
	}

	public bool measureY() {							//Sends string to measure Y value
		return sendCommand ("G(Y.RAW)");
	}

	/// <summary>
	/// Sent as lowercase hex padded to two digits: 9 gives "09" and 255 gives "ff". Values above
	/// 255 give three digits.
	/// </summary>
	public bool SetPotValue50k (int value) {					//set potentishometer values
		string hexvalue = value.ToString("x");
		if (hexvalue.Length == 1)
			hexvalue = "0" + hexvalue;		//pad with leading zero if only one digit
		EvnelioBluetooth.Debugprint ("JR Sending to tds 50kpot: " + hexvalue);
		return sendCommand ("S(Laser.POW[00," + hexvalue + "])");  		//00 in list is the 50k potentionmeter
	}

	public bool SetPotValue10k(int value) {					//set potentishometer values
		string hexvalue = value.ToString("x");
		if (hexvalue.Length == 1)
			hexvalue = "0" + hexvalue;		//pad with leading zero if only one digit
		EvnelioBluetooth.Debugprint ("JR Sending to tds 10kpot: " + hexvalue);
		return sendCommand ("S(Laser.POW[01," + hexvalue + "])");  		//01 in list is the 10k potentionmeter
	}

	public bool setFullLaser() {									//set laser to full power
		if (this.SetPotValue50k(255) == true) {
			return this.SetPotValue10k (99);				//highest values for the two potentiometers, 255 and 99
		} else {
			return false;												//hope this never happens, but if so quit
		}
	}

    public bool setLaserOn()
    {														//switches the laser on
		return sendCommand ("S(Laser.On)");
    }

	public bool setLaserOff()														//switches the laser off
	{
		return sendCommand ("S(Laser.Off)");														
	}

	public bool readLinTable() {											//read the linearization table for sensor
		return sendCommand("G(Y.CALIBFACTORS)");															//returns true if the request was sent
	}

	/// <summary>
	/// Returns comma-separated tags for what was parsed, or "NW" when no reply was awaited.
	/// </summary>
	public string rxHandler(string inputs) {						//command is :btsent::sensornumber:command:checksum: the first is bt command, then sensornumber, then sensors
		string rxReturnString = string.Empty;							//stringreturned to BtisPlugin to give oversight about what happend and what is needed to do
        if (waitingforresponse == true) {
			try {
				// Cleared before parsing, so a reply that fails to parse still lets the next
				// command be sent.
				waitingforresponse = false;
				if (inputs.Contains ("Y1.RAW=") && inputs.Contains ("Y2.RAW=")) {									//contains y.raw then treat value
					// The Y1 text runs up to the first comma in the whole message, and the Y2 text
					// runs up to ":1234:>>". Hex above 7FFF parses as a negative Int16.
					string tempivalue = zerotrim(inputs.Substring(inputs.IndexOf ("Y1.RAW=") + 7, inputs.IndexOf(",") - (inputs.IndexOf ("Y1.RAW=") + 7)));
					iX1 = Convert.ToInt16 (tempivalue, 16);

					tempivalue = zerotrim(inputs.Substring (inputs.IndexOf ("Y2.RAW=") + 7, inputs.IndexOf (":1234:>>") - (inputs.IndexOf ("Y2.RAW=") + 7)));
					this.iX2 = Convert.ToInt16 (tempivalue, 16);
					
					// Bands on iX1+iX2: below 1020 means no laser, above 2820 means overflow, and
					// anything between gives a reading. Both outer bands store an invalid NaN
					// sample, so Yval becomes NaN.
					if ((iX1 + iX2) < 1020) {			//if laser totally on dark
						int ix;
						for (ix = Yraw.Length - 1; ix > 0; ix--) {	//move values down one index
							Yraw [ix] = Yraw [ix - 1];
						}
						Yraw [0].value = float.NaN;
						Yraw [0].valid = false;
						if(laserhit == true || laserOverflow == true){
							rxReturnString += "LH,";	//laser just lost
						}
						laserhit = false;
						laserOverflow = false;
					} else if ((iX1 + iX2) > 2820) { //if laser is mistakenly adjusted too high. Laser is inte index sensor but behind it
						int ix;
						for (ix = Yraw.Length - 1; ix > 0; ix--) {			//move values down one index
							Yraw [ix] = Yraw [ix - 1];
						}
						Yraw [0].value = float.NaN;
						Yraw [0].valid = false;
						if (laserhit == false || laserOverflow == false) {
							rxReturnString += "LH,";	//laser just came on the unit
						}
						laserhit = true;
						laserOverflow = true;
					} else {			//laser on sensor but not outside it
						int ix;
						for (ix = Yraw.Length - 1; ix > 0; ix--) {			//move values down one index
							Yraw [ix] = Yraw [ix - 1];
						}
						// The table works in 0.001 mm steps, so 1056 becomes 1.056. The sum here
						// is at least 1020, so the 32765 branch in iLinjarisera is not reached.
						Yraw [0].value = ((Single)(iLinjarisera (iX1, iX2, Linjarisering))) / 1000;
						Yraw [0].valid = true;										//valid value receioved						
						if (laserhit == false || laserOverflow == true) {
							rxReturnString += "LH,";	//laser just came on the unit
						}
						laserhit = true;
						laseradjusted = true;
						laserOverflow = false;
					}
					Yval = Yraw [0].value;			//actual value shown on screen is just the last one. 
					rxReturnString += "Y,";
	
				}
				if (inputs.Contains ("RX.RAW=") && inputs.Contains ("RY.RAW=")) {										//contains r.raw then treat value
					string tempivalue = zerotrim(inputs.Substring (inputs.IndexOf ("RX.RAW=") + 7, inputs.IndexOf (",") - (inputs.IndexOf ("RX.RAW=") + 7)));
					Int16 rx = Convert.ToInt16 (tempivalue, 16);
					
					tempivalue = zerotrim(inputs.Substring (inputs.IndexOf ("RY.RAW=") + 7, inputs.IndexOf (":1234:>>") - (inputs.IndexOf ("RY.RAW=") + 7)));
					Int16 ry = Convert.ToInt16 (tempivalue, 16);
					
					// Degrees rounded to 0.01, shifted by 270, wrapped, then negated. For sensor 2
					// with rx=1 and ry=0: atan2 is 0, (0+270)%360-180 is 90, so Rval is -90. Other
					// addresses keep the old Rval but still report "R,".
					if (this.sensorAddress == "1") {//rx, ry degrees = atan2(y,x)
						this.Rval = -( (-Mathf.RoundToInt (Mathf.Atan2(ry, rx) * Mathf.Rad2Deg*100)/100f + 270) % 360 - 180);						//sensor 1 gives angles in other directions
					} else if (this.sensorAddress == "2") {
						this.Rval = -( (Mathf.RoundToInt (Mathf.Atan2 (ry, rx) * Mathf.Rad2Deg*100)/100f + 270) % 360 - 180);
					}	//counter-clockwise
					rxReturnString += "R,";
				}
				if (inputs.Contains ("Battery=")) {													//contains battery voltage
					string tempivalue;
					if (inputs.Contains ("STATUS")) {
						tempivalue = zerotrim (inputs.Substring (inputs.IndexOf ("Battery=") + 8, inputs.IndexOf (",STATUS=") - (inputs.IndexOf ("Battery=") + 8)));
						// The +9 skips "STATUS=" and two more characters. The next two characters
						// are flags: the first means charging, the second means low battery. Any
						// other pair clears both.
						string firmwarestatus = inputs.Substring (inputs.IndexOf ("STATUS=") + 9, 2);
						if (firmwarestatus == "01") {
							this.charging = false;
							this.batterywarning = true;
						} else if (firmwarestatus == "10") {
							this.charging = true;
							this.batterywarning = false;
						} else if (firmwarestatus == "11") {
							this.charging = true;
							this.batterywarning = true;
						} else {
							this.charging = false;
							this.batterywarning = false;
						} 
						EvnelioBluetooth.Debugprint ("BattStat:" + firmwarestatus + " ch:" + this.charging.ToString () + " bw:" + this.batterywarning.ToString ());
					} else {
						tempivalue = zerotrim (inputs.Substring (inputs.IndexOf ("Battery=") + 8, inputs.IndexOf (":1234:>>") - (inputs.IndexOf ("Battery=") + 8)));
					}
					// Scaled to a percentage of 65535: 0x8000 gives 3276800/65535 = 50. A result
					// below 1 leaves the previous batterylevel unchanged.
					int batteryraw = Convert.ToInt32 (tempivalue, 16) * 100;
					if ((batteryraw / 65535) >= 1)
						this.batterylevel = batteryraw / 65535;
					EvnelioBluetooth.Debugprint ("Level:" + this.batterylevel.ToString ());
					rxReturnString += "B,";
				} 
				if (inputs.Contains ("Y.CALIBFACTORS=")) {						//contains linearization parameters
					string tempivalue;
					// Everything after the first '[' is split at commas. At most 38 entries are
					// stored; with fewer, the remaining entries keep their earlier values.
					string[] linarray = inputs.Substring(inputs.IndexOf('[') + 1).Split(',');		//messagedata is
					EvnelioBluetooth.Debugprint ("JR ystrins " + inputs.Substring(inputs.IndexOf('[') + 1));
					int ix;																			//linarray[0] then linarray[1] etc
					for(ix = 0; ix < linarray.Length && ix < 38; ix++){
						tempivalue = zerotrim (linarray[ix]);
						Linjarisering[ix] = Convert.ToInt16 (tempivalue, 16);		//integer array with 0.001 mm steps
					}
					string linarraystr = string.Empty;
					foreach(Int16 linarrayint in Linjarisering) {
						linarraystr += (linarrayint.ToString ()) + " ";
					}																//could have used bitconverter but dont trust endians
					EvnelioBluetooth.Debugprint ("linj:" + linarraystr);
					rxReturnString += "C,";
				}
				if (inputs.Contains("timeout")) { 								//BtisPlugIn detected waitingforresponse too long
					rxReturnString += "timeout,";
				}
				if (inputs.Contains(":Ok:")) {									//unit replys ok , like connect or charge etc
					rxReturnString += "Ok,";
				}
		        if (inputs.Contains(":Nok:")) {
					EvnelioBluetooth.Debugprint (this.sensorAddress + " Nok");								//replies not ok, could be to low battery warning
					rxReturnString += "Nok,";
				}
			} catch  {															//some parsing failed
				EvnelioBluetooth.Debugprint ("JRY Parser ERROR");
			}
			return rxReturnString;
		} else {
			return "NW";														//NW not waitingforresponse
		}
    }

	//Declare ADC-transfer-function linearization
	private int iLinjarisera( Int16 iX1, Int16 iX2, Int16[] iArray) //Converts uncorrected sensor input value into corrected for linearity
	{
		//Declare support variables, input (iX1,iX2), output (iX), array[40]

		Int16 index, iX;
		float fSlope;
		Int64 lSummaN,lX1,lX2;
		Int16 iSum;

		// The table holds (input, output) pairs at even and odd indexes. The search starts at the
		// second pair and stops at index 36, so inputs outside the table are extrapolated from the
		// first or last segment.
		index = 2;
		lX1=iX1;						//convert integers to long
		lX2=iX2;
		lSummaN=(lX1+lX2);
		// A sum of 1000 or less returns 32765.
		if (lSummaN>1000)
		{
			// Normalised difference scaled by 4225: iX1=600 and iX2=1000 give 400*4225/1600 =
			// 1056, negated to -1056.
			iSum=(Int16)(((lX2-lX1)*4225L)/lSummaN);
			iSum*=-1;
			
			while ((iArray[index]<iSum)&&(index<36)) index += 2;
			
			// Linear interpolation between the output at index-1 and the output at index+1, in
			// proportion to where iSum lies between their inputs.
			fSlope=(float)(iArray[index + 1] - iArray[index - 1]) / (iArray[index] - iArray[index - 2]);

			
			
			iX=(Int16)(iArray[index - 1] + (int)(fSlope * (iSum - iArray[index - 2])));
		}
		else
			iX=32765;
				
		return iX;
	}

	/// <summary>
	/// Strips leading '0' characters but keeps at least one: "007" gives "7" and "000" gives "0".
	/// </summary>
	string zerotrim(string input) {
		while (input.IndexOf('0') == 0 && input.Length >1)
			input = input.Substring(1, input.Length - 1);
		return input;
	}


    void Start()
    {

	}

    void Update()
    {
	}
}
