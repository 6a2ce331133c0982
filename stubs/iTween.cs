// Stand-in for the iTween animation plug-in (not its code): Hash, MoveTo and RotateTo with the keys
// this app passes (x, y, z, time, islocal; the ease is taken as linear), moving over game time.
using System.Collections;
using UnityEngine;

public class iTween
{
    public enum EaseType
    {
        easeOutQuint
    }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    static float Get(Hashtable args, string key, float current)
    {
        return args.Contains(key) ? System.Convert.ToSingle(args[key]) : current;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        Vector3 from = t.position;
        Vector3 to = new Vector3(Get(args, "x", from.x), Get(args, "y", from.y), Get(args, "z", from.z));
        Engine.StartCoroutine(Run(Get(args, "time", 1f), f => t.position = Vector3.Lerp(from, to, f)));
    }

    public static void RotateTo(GameObject target, Hashtable args)
    {
        Transform t = target.transform;
        Quaternion from = t.rotation;
        Quaternion to = Quaternion.Euler(Get(args, "x", 0f), Get(args, "y", 0f), Get(args, "z", 0f));
        Engine.StartCoroutine(Run(Get(args, "time", 1f), f => t.rotation = Quaternion.Slerp(from, to, f)));
    }

    static IEnumerator Run(float time, System.Action<float> apply)
    {
        float start = Time.time;
        while (Time.time < start + time)
        {
            apply((Time.time - start) / time);
            yield return null;
        }
        apply(1f);
    }
}
