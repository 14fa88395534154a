/*
 * Defines the Remix options menu: the constructor binds five boolean settings to config keys, each
 * defaulting to on, and Initialize lays out one tab with a title label plus a checkbox and text
 * label for each setting. The public Configurable fields are what the gameplay hooks read at run
 * time, while the checkbox fields only hold the widgets built during Initialize.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace renlenor.NoFriendFire;

public class NoFireOptions : OptionInterface
{
    /// <summary>
    /// Each hook reads .Value at the moment it fires, so a changed checkbox applies on that hook's
    /// next check.
    /// </summary>
    public readonly Configurable<bool> lizardsIgnorePup;
    public readonly Configurable<bool> NoTLizardFire;
    public readonly Configurable<bool> NoHighLizardFire;
    public readonly Configurable<bool> NoScavengerFire;
    public readonly Configurable<bool> NoSaintFire;

    /// <summary>
    /// Created in Initialize rather than the constructor, so these stay null until the menu is
    /// built.
    /// </summary>
    private OpCheckBox _lizardsIgnorePup;
    private OpCheckBox _NoTLizardFire;
    private OpCheckBox _NoHighLizardFire;
    private OpCheckBox _NoScavengerFire;
    private OpCheckBox _NoSaintFire;
    
    public NoFireOptions()
    {
        // Each key string names the stored setting, and every option starts enabled.
        this.lizardsIgnorePup = config.Bind("lizardsIgnorePup", true);
        this.NoTLizardFire = config.Bind("NoTLizardFire", true);
        this.NoHighLizardFire = config.Bind("NoHighLizardFire", true);
        this.NoScavengerFire = config.Bind("NoScavengerFire", true);
        this.NoSaintFire = config.Bind("NoSaintFire", true);
    }

    public override void Initialize()
    {
        // Taken from the global RainWorld instance; every visible string below passes through it.
        var translator = RWCustom.Custom.rainWorld.inGameTranslator;
        base.Initialize();
        
        var mainTab = new OpTab(this, "Options");
        
        Tabs = new OpTab[]
        {
            mainTab
        };
      
        mainTab.AddItems(new OpLabel(10f, 540f, translator.Translate("No Friend Fire"), bigText: true)
        {
            alignment = FLabelAlignment.Left
        });
        // Each checkbox is tied to its Configurable, and its y position matches the label added
        // beside it below (450, 420, 390, 330 and 270, top to bottom).
        this._lizardsIgnorePup = new OpCheckBox(lizardsIgnorePup, new Vector2(220f, 450f));
        this._NoTLizardFire = new OpCheckBox(NoTLizardFire, new Vector2(220f, 420f));
        this._NoHighLizardFire = new OpCheckBox(NoHighLizardFire, new Vector2(220f, 390f));
        this._NoScavengerFire = new OpCheckBox(NoScavengerFire, new Vector2(250f, 330f));
        this._NoSaintFire = new OpCheckBox(NoSaintFire, new Vector2(220f, 270f));
        

        // Labels sit at x 10 with width 200, so the text ends at 210, just left of the checkboxes.
        mainTab.AddItems(new OpLabel(new Vector2(10f, 450f), new Vector2(200f, 24f),
                translator.Translate("Tamed lizards ignore slugpups"),
                FLabelAlignment.Left), this._lizardsIgnorePup
        );
        mainTab.AddItems(new OpLabel(new Vector2(10f, 420f), new Vector2(200f, 24f),
                translator.Translate("No tamed lizards friend fire"),
                FLabelAlignment.Left), this._NoTLizardFire
        );
        mainTab.AddItems(new OpLabel(new Vector2(10f, 390f), new Vector2(200f, 24f),
                translator.Translate("No High reputation lizards friend fire"),
                FLabelAlignment.Left), this._NoHighLizardFire
        );
        mainTab.AddItems(new OpLabel(new Vector2(10f, 330f), new Vector2(200f, 24f),
                translator.Translate("No High reputation Scavengers friend fire"),
                FLabelAlignment.Left), this._NoScavengerFire
        );
        mainTab.AddItems(new OpLabel(new Vector2(10f, 270f), new Vector2(200f, 24f),
                translator.Translate("No Saint friend fire"),
                FLabelAlignment.Left), this._NoSaintFire
        );
    }
}
