using UnityEngine;
using System;

/// <summary>
/// Holds connection state and sends one command at a time; subclasses parse the replies.
/// </summary>
public class Sensor
{	//base class for all sensors. laserdials, ictalign(at this stage not implemented) and fsa(in development)
	private const int disconnected = 0;
	private const int bonding = 1;
	private const int connecting = 2;
	private const int isconnected = 3;
	private const int disconnecting = 4;
	private const int unbonding = 5;

	public int batterylevel;        //not implemented in all models
	public int connectStatus;	//status, disconnected, connected, disconnecting and so on
	public string btName = string.Empty;
    public string btAddress = string.Empty;
	public string sensorAddress = string.Empty;		//not normally string so parse them in all functions using it
	public bool waitingforresponse;					//to control that we wait for the result from any command, goes to false afetr rx or timeout


	public Sensor()
	{
    }

	/// <summary>
	/// Returns true without a new request when already connecting or connected. A true result from
	/// a new request only means connecting has started. sensorAddress must parse as an integer, or
	/// Int32.Parse throws.
	/// </summary>
	public bool connect(string name) {		//This function initiates a connect or checks if a connection is already established
		EvnelioBluetooth.Debugprint("Entering connect with param " + name);

		if (connectStatus == isconnected)  {	//if already connected dont send
			EvnelioBluetooth.Debugprint ("already connected " + name);
			return true;
		} else if (this.connectStatus == connecting) {  //if currently connecting don't send another
			EvnelioBluetooth.Debugprint ("already connecting " + name);
			return true;
		} else {  //not connecting, neither connected
			EvnelioBluetooth.Debugprint ("JR already bonded " + name);
			EvnelioBluetooth.Debugprint ("JR try connect td" + name);
			if (EvnelioBluetooth.connectDevice (name, Int32.Parse(sensorAddress))) {     //connect = pair and connect
				this.btName = name;
				this.connectStatus = connecting;
				return true;		//so far a success, not connected yet thought. Connectingstatus will tell us after some seconds
			} else {
				EvnelioBluetooth.Debugprint("JR failed connect td"+name);
				return false;
			}
		}
	}

	public bool measureBatt() {				//requests the battery level
		return this.sendCommand("G(Battery)");
	}

	/// <summary>
	/// Works only from the connected state, and success moves to disconnecting, not disconnected.
	/// </summary>
	public bool disconnect() {
		if (connectStatus != isconnected) {
			return false;
		}
		if (EvnelioBluetooth.disconnectDevice (btName, Int32.Parse(sensorAddress))) {
			connectStatus = disconnecting;
			return true;
		} else {
			return false;	//failed EvnelioBluetooth disconnect
		}
	}

	public bool sendCommand(string outputs) { 				//could be measure, laser control etc

		EvnelioBluetooth.Debugprint("JR Sendcommand: " +outputs);
        // After a send, waitingforresponse stays true until rxHandler runs, so later commands
        // return false in the meantime.
        if (waitingforresponse==false && connectStatus == isconnected) {
			EvnelioBluetooth.Debugprint("JR Sendcommand2: " +outputs);
            // Addresses 1, 4, 10 and 40 pass 1 to EvnelioBluetooth.sendCommand; addresses 2, 8, 20
            // and 80 pass 2.
            if (sensorAddress == "1" || sensorAddress == "4" || sensorAddress == "10" || sensorAddress == "40")
            {      //we dont need to know id the have sensor address 1, 4, 10 or 40, we just want to know its the first sensor
				EvnelioBluetooth.convertInput(sensorAddress, "0", EvnelioBluetooth.sendCommand(EvnelioBluetooth.convertOutput("0",sensorAddress, outputs), 1));
            }
            else if (sensorAddress == "2" || sensorAddress == "8" || sensorAddress == "20" || sensorAddress == "80")
            {
				EvnelioBluetooth.convertInput(sensorAddress, "0", EvnelioBluetooth.sendCommand(EvnelioBluetooth.convertOutput("0",sensorAddress,outputs), 2));
			}
			waitingforresponse=true;
			return true;
		} else {
			EvnelioBluetooth.Debugprint("JR Sendcommand3 unit:"+btAddress+" "+btName+" wfr: " + waitingforresponse.ToString()+ " connectstatus:"+connectStatus.ToString());
			return false;
		}
    }
}
