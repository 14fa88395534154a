// Stand-in for Remix, the game's mod menu (Menu.Remix.MixedUI): settings bound by key, a mod's tabs
// and their items, and the registry through which the menu finds a mod's options screen by id.
using System.Collections.Generic;
using UnityEngine;

namespace Menu.Remix.MixedUI;

public class OptionInterface
{
    public readonly ConfigHolder config = new ConfigHolder();
    public OpTab[] Tabs;

    public virtual void Initialize()
    {
    }

    public class ConfigHolder
    {
        public Configurable<T> Bind<T>(string key, T defaultValue) => new Configurable<T>(key, defaultValue);
    }
}

public class Configurable<T>
{
    public readonly string key;
    public T Value;

    public Configurable(string key, T defaultValue)
    {
        this.key = key;
        this.Value = defaultValue;
    }
}

public class OpTab
{
    public readonly string name;
    public readonly List<object> items = new List<object>();

    public OpTab(OptionInterface owner, string name) => this.name = name;

    public void AddItems(params object[] items) => this.items.AddRange(items);
}

public enum FLabelAlignment { Left, Center, Right }

public class OpLabel
{
    public Vector2 pos, size;
    public string text;
    public FLabelAlignment alignment;
    public bool bigText;

    public OpLabel(float posX, float posY, string text, bool bigText = false)
        : this(new Vector2(posX, posY), Vector2.zero, text, FLabelAlignment.Center, bigText)
    {
    }

    public OpLabel(Vector2 pos, Vector2 size, string text, FLabelAlignment alignment = FLabelAlignment.Center, bool bigText = false)
    {
        this.pos = pos;
        this.size = size;
        this.text = text;
        this.alignment = alignment;
        this.bigText = bigText;
    }
}

public class OpCheckBox
{
    public readonly Configurable<bool> cfg;
    public Vector2 pos;

    public OpCheckBox(Configurable<bool> config, Vector2 pos)
    {
        this.cfg = config;
        this.pos = pos;
    }
}

public static class MachineConnector
{
    private static readonly Dictionary<string, OptionInterface> registered = new Dictionary<string, OptionInterface>();

    public static void SetRegisteredOI(string modID, OptionInterface oi) => registered[modID] = oi;

    public static OptionInterface GetRegisteredOI(string modID) => registered.GetValueOrDefault(modID);

    // What the menu does when the user opens a mod's config: it has the mod build its screen.
    public static OptionInterface OpenScreen(string modID)
    {
        var oi = registered[modID];
        oi.Initialize();
        return oi;
    }
}
