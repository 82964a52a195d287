/*
 * Interactable sign that shows a localized message in the sign UI while highlighted and closes it
 * when interaction is disabled, replacing PLAYER_NAME with the dungeon host's name. Its display
 * type and message keys round-trip through Export and Import as a sign element.
 */
using System;
using System.Xml.Linq;
using UnityEngine;

public class Sign : Interactable, IXml
{
    public LocalizedString message = new LocalizedString("Message");
    public LocalizedString message2 = new LocalizedString("Message_Host");
    public Sprite signImage;
    public ESignDisplayType signType;

    public override void Interactive(GameObject actor)
    {
        base.Interactive(actor);
    }

    public override void InteractionHighlighted()
    {
        base.InteractionHighlighted();
        var keywords = new Loc.KeywordValue[] { new Loc.KeywordValue("PLAYER_NAME", DungeonManager.Instance.hostName) };
        // Normal signs always show message. Other types show message2 when a server is active and
        // message elsewhere. The panel is placed a quarter unit above the top of the actor's size.
        if (signType == ESignDisplayType.Normal)
        {
            UIManager.Instance.GetElement<UI_SignMessage>().Open(this.transform, Loc.Convert(message.ToString(), keywords), signImage, TopdownActor.YPos + TopdownActor.size.y + .25f);
        }
        else
        {
            if (Mirror.NetworkServer.active)
            {
                UIManager.Instance.GetElement<UI_SignMessage>().Open(this.transform, Loc.Convert(message2.ToString(), keywords), signImage, TopdownActor.YPos + TopdownActor.size.y + .25f);
            }
            else
            {
                UIManager.Instance.GetElement<UI_SignMessage>().Open(this.transform, Loc.Convert(message.ToString(), keywords), signImage, TopdownActor.YPos + TopdownActor.size.y + .25f);
            }
        }
    }

    public override void InteractionDisabled()
    {
        base.InteractionDisabled();
        UIManager.Instance.GetElement<UI_SignMessage>().Close();
    }

    public XElement Export()
    {
        // Writes the type as its integer value and the localization keys rather than translated
        // text, so Import can restore them.
        XElement signEntity = new XElement("sign");
        signEntity.Add(new XElement("type", (int)signType));
        signEntity.Add(new XElement("message", message.key));
        signEntity.Add(new XElement("message2", message2.key));
        return signEntity;
    }

    public void Import(XElement element)
    {
        XElement signEntity = element.Element("sign");
        // Without a sign element nothing changes. With one, the type falls back to Normal and each
        // key to empty unless its child is present, so earlier values are not kept. A non-numeric
        // type leaves Normal.
        if(signEntity != null)
        {
            signType = ESignDisplayType.Normal;
            var signTypeEntity = signEntity.Element("type");
            if (signTypeEntity != null)
            {
                if(int.TryParse(signTypeEntity.Value, out int resultType))
                {
                    signType = (ESignDisplayType)resultType;
                }
            }
            
            message.key = "";
            var textEntity = signEntity.Element("message");
            if(textEntity != null)
            {
                message.key = textEntity.Value + "";
            }
            message2.key = "";
            var textEntity2 = signEntity.Element("message2");
            if (textEntity2 != null)
            {
                message2.key = textEntity2.Value + "";
            }
        }
    }
}
