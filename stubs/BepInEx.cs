// Stand-in for BepInEx, the mod loader: the plugin attribute that the loader looks for, and the
// plugin base class. Loading itself is the host's part (see example/).
using System;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public readonly string GUID;

    public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
}

public class BaseUnityPlugin
{
}
