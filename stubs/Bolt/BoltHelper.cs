// Stand-in for the Bolt visual-scripting runtime: a hook raises the custom event of its name. No graphs run
// here, so the event is logged with its arguments and handed to whoever listens on BoltHook.Raised.
using System;
using System.Linq;
using UnityEngine;

public static class BoltHelper
{
    public static BoltHook CreateHook(string name, bool global) => new BoltHook(name, global);
}

public class BoltHook
{
    public static event Action<string, object[]> Raised;

    public BoltHook(string name, bool global) { Name = name; Global = global; }
    public string Name { get; }
    public bool Global { get; }

    public void Execute(GameObject target, params object[] args)
    {
        Debug.Log("[Bolt] custom event '" + Name + "'" + (Global ? " (global)" : "") + " with " + string.Join(", ", args.Select(a => a?.ToString() ?? "null")));
        Raised?.Invoke(Name, args);
    }
}
