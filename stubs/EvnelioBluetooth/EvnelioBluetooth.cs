// Stand-in for the EvnelioBluetooth phone plug-in (not its code): discovery, connections and commands
// to the simulated laser units of LaserWorld. Every answer reaches the object named in createBTInstance
// through UnitySendMessage(name, "rxHandler", text) on a later frame, never inside the call.
using System.Collections;
using UnityEngine;

public static class EvnelioBluetooth
{
    public const float DiscoverySeconds = 12f;

    public static bool isLaserKit;
    static string receiver;
    static string[] unitFilter = new string[0];
    static bool discovering;
    static int discoveryRun;

    public static void Reset()
    {
        receiver = null;
        unitFilter = new string[0];
        discovering = false;
        discoveryRun++;
        LaserWorld.Reset();
    }

    static void Send(string text)
    {
        if (receiver != null)
        {
            Engine.UnitySendMessage(receiver, "rxHandler", text);
        }
    }

    public static void Debugprint(string text)
    {
        Debug.Log(text);
    }

    public static void createBTInstance(string objectName)
    {
        receiver = objectName;
        Send(LaserWorld.bluetoothOn ? "Bluetooth enabled" : "Error: Bluetooth not enabled");
    }

    public static void setBtUnitFilter(string[] filter)
    {
        unitFilter = filter;
    }

    // Asks the user to turn Bluetooth on; here the radio is turned on only by the player's `bluetooth on`.
    public static void requestBluetooth()
    {
        if (LaserWorld.bluetoothOn)
        {
            Send("Bluetooth enabled");
        }
    }

    public static void startDiscovery()
    {
        if (!LaserWorld.bluetoothOn || discovering)
        {
            return;
        }
        discovering = true;
        Engine.StartCoroutine(Discover(++discoveryRun));
    }

    static IEnumerator Discover(int run)
    {
        Send("discovery started");
        float end = Time.time + DiscoverySeconds;
        foreach (LaserUnit unit in LaserWorld.units.ToArray())
        {
            yield return new WaitForSeconds(0.5f);
            if (run != discoveryRun) yield break;
            if (unit.on && System.Array.Exists(unitFilter, f => unit.name.Contains(f)))
            {
                Send("found bt:" + unit.name + ";");
            }
        }
        while (Time.time < end)
        {
            yield return null;
            if (run != discoveryRun) yield break;
        }
        discovering = false;
        Send("discovery finished");
    }

    public static void cancelDiscovery()
    {
        if (discovering)
        {
            discovering = false;
            discoveryRun++;
            Send("discovery finished");
        }
    }

    public static bool connectDevice(string name, int socket)
    {
        Engine.StartCoroutine(Connect(LaserWorld.Find(name), socket));
        return true;
    }

    static IEnumerator Connect(LaserUnit unit, int socket)
    {
        bool reachable = LaserWorld.bluetoothOn && unit != null && unit.on;
        yield return new WaitForSeconds(reachable ? 1f : 3f);
        if (reachable && LaserWorld.bluetoothOn && unit.on)
        {
            unit.connected = true;
            Send("connected socket " + socket);
        }
        else
        {
            Send("connect failed socket " + socket);
        }
    }

    public static bool disconnectDevice(string name, int socket)
    {
        LaserUnit unit = LaserWorld.Find(name);
        if (unit != null && unit.connected)
        {
            Drop(unit);
        }
        return true;
    }

    static void Drop(LaserUnit unit)
    {
        unit.connected = false;
        unit.laserOn = false;
        Send("disconnected bt:" + unit.name);
    }

    public static string convertOutput(string source, string sensorAddress, string command)
    {
        return "<" + source + ":" + sensorAddress + ":" + command + ":1234:>>";
    }

    // Sends a packet to the unit connected on the socket; returns its reply, or null when none is connected.
    public static string sendCommand(string packet, int socket)
    {
        string sensorAddress = socket.ToString();
        LaserUnit unit = LaserWorld.units.Find(u => u.connected && u.Address == sensorAddress);
        if (unit == null)
        {
            return null;
        }
        int start = packet.IndexOf(':', packet.IndexOf(':') + 1) + 1;
        return LaserWorld.Reply(unit, packet.Substring(start, packet.IndexOf(":1234:>>") - start));
    }

    // Turns a unit's reply into the message the app parses: <0:A:PAYLOAD:1234:>>
    public static void convertInput(string sensorAddress, string destination, string reply)
    {
        if (reply != null)
        {
            Send("<" + destination + ":" + sensorAddress + ":" + reply + ":1234:>>");
        }
    }

    // The player's `unit <M|S> <on|off>`: a unit switched off drops its connection.
    public static void SetUnitPower(string role, bool on)
    {
        foreach (LaserUnit unit in LaserWorld.units)
        {
            if (unit.role != role) continue;
            unit.on = on;
            if (!on && unit.connected) Drop(unit);
        }
    }

    // The player's `bluetooth <on|off>`: turning the radio off ends discovery and drops every connection.
    public static void SetBluetooth(bool on)
    {
        LaserWorld.bluetoothOn = on;
        if (!on)
        {
            cancelDiscovery();
            foreach (LaserUnit unit in LaserWorld.units)
            {
                if (unit.connected) Drop(unit);
            }
        }
        Send("BT state: " + (on ? "on" : "off"));
    }
}
