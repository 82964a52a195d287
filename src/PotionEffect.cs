/*
 * Base behaviour for a drinkable potion. The server calls the drink hooks: consuming reports the
 * potion to the avatar, and sound effects are broadcast to clients through RPCs. Subclasses
 * override the virtual members to add effects, client visuals and tooltip text. Static helpers
 * return highlight colours that switch under the colorblind option.
 */
using Mirror;
using System.Text;
using FMODUnity;
using UnityEngine;

public class PotionEffect : NetworkBehaviour
{
    public EventReference gulpSoundEvent;
    public EventReference drinkSoundEvent;
    public bool canUseInBattle = true;

    public WieldingPotion connect;

    public virtual bool IsHealEffectPotion => false;
    /// <summary>
    /// When a subclass returns false, CreateEffect_OnDrink skips ReceivePotionDrinkEvent.
    /// </summary>
    public virtual bool DecreaseItemOnDrink => true;


    public LocalizedString effectString = new LocalizedString("PotionEffect_");

    
    public virtual bool CanDrink()
    {
        return true;
    }

    public virtual void NoticeCantDrink()
    {

    }

    [Server]
    public virtual void OnStartDrink(UnitAvatar avatar)
    {


        RpcCreateGulpVisual(avatar.transform.position);
    }
    [Server]
    public virtual void OnStopDrink(UnitAvatar avatar)
    {

    }

    [Server]
    public virtual void CreateEffect_OnDrink(UnitAvatar avatar)
    {
        if(DecreaseItemOnDrink)
            avatar.ReceivePotionDrinkEvent(this);

        RpcCreateDrinkVisual(avatar.transform.position);
    }
    
    [ClientRpc]
    void RpcCreateGulpVisual(Vector3 position)
    {
        // One-shot FMOD pattern: releasing right after start lets the sound finish before the
        // instance is freed.
        var fev =  RuntimeManager.CreateInstance(gulpSoundEvent);
        fev.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        fev.start();
        fev.release();
    }

    [ClientRpc]
    void RpcCreateDrinkVisual(Vector3 position)
    {
        // Forwards to the virtual method so subclasses can add client-side visuals.
        CreateDrinkVisual(position);
    }

    public virtual void CreateDrinkVisual(Vector3 position)
    {
        var fev = RuntimeManager.CreateInstance(drinkSoundEvent);
        fev.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        fev.start();
        fev.release();
    }

    /// <summary>
    /// Joins start, the localized text and end; Trim removes the newline added by AppendLine, e.g.
    /// "&lt;b&gt;", "&lt;/b&gt;" gives "&lt;b&gt;text&lt;/b&gt;".
    /// </summary>
    public virtual string GetEffectString(string start, string end)
    {

        StringBuilder description = new StringBuilder();

        string sender = start;

        
        description.Append(sender);
        description.Append(effectString.ToString());
        description.AppendLine(end);

        return description.ToString().Trim();
    }

    public static Color GetPositiveColor()
    {
        // Colorblind mode 1 swaps green for blue; any other value, or missing options, keeps
        // green.
        if(OptionsBinding.Instance && OptionsBinding.Instance.Options != null && OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 1)
        {
            return new Color(0.059f, 0.576f, 1, 1);
        }

        return Color.green;
    }

    public static Color GetNegativeColor()
    {
        if (OptionsBinding.Instance && OptionsBinding.Instance.Options != null && OptionsBinding.Instance.Options.GetInt("ColorblindMode") == 1)
        {
            return new Color(0.973f, 0.957f, 0.067f, 1);
        }

        return Color.red;
    }

}
