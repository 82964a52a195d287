/*
 * Shows the overlay images on a stone-tablet frame and fades them by changing alpha every frame.
 * The level-up, level-down, placed and charm setters store a flag and activate the image when it
 * is true. Update then raises alpha while the flag is set or lowers it while it is clear, and
 * deactivates the image once it reaches zero. HideAll resets every image and flag at once, and
 * FailCriteria briefly flashes a criteria image.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_StoneTabletAppliedFrame : MonoBehaviour
{
    public Image lvUpImage;
    public Image lvDownImage;
    public Image criteriaPlacedImage;
    public Image criteriaAnyItemImage;
    public Image criteriaCharmImage;

    /// <summary>
    /// These flags are fade targets: setting one false does not hide the image at once; Update
    /// fades it out.
    /// </summary>
    private bool lvUpActive = false;
    private bool lvDownActive = false;
    private bool placedActive = false;
    private bool charmActive = false;

    public Material lvUpMaterial;
    public Material lvUpMaterial_Colorblind;
    public Material lvDownMaterial;
    public Material lvDownMaterial_Colorblind;

    private void Update()
    {
        // Level images fade in at 2.5 alpha per second up to 1 and out at 3.6 per second, so 0→1
        // takes 0.4 s and 1→0 about 0.28 s.
        if (lvUpImage.gameObject.activeSelf)
        {
            Color c = lvUpImage.color;

            if (lvUpActive)
            {
                c.a += Time.deltaTime * 2.5f;
                if (c.a > 1.0f) c.a = 1.0f;
            }
            else
            {
                c.a -= Time.deltaTime * 3.6f;
                if (c.a < 0.0f) 
                {
                    // Deactivating at zero means Update skips this image until a setter activates
                    // it again.
                    lvUpImage.gameObject.SetActive(false);
                    c.a = 0.0f;
                }
            }

            lvUpImage.color = c;
        }

        if (lvDownImage.gameObject.activeSelf)
        {
            Color c = lvDownImage.color;

            if (lvDownActive)
            {
                c.a += Time.deltaTime * 2.5f;
                if (c.a > 1.0f) c.a = 1.0f;
            }
            else
            {
                c.a -= Time.deltaTime * 3.6f;
                if (c.a < 0.0f) 
                {
                    lvDownImage.gameObject.SetActive(false);
                    c.a = 0.0f;
                }
            }

            lvDownImage.color = c;
        }

        // Criteria images move 2 alpha per second and cap at 0.7, so 0→0.7 takes 0.35 s.
        if (criteriaPlacedImage.gameObject.activeSelf)
        {
            Color c = criteriaPlacedImage.color;

            if (placedActive)
            {
                c.a += Time.deltaTime * 2.0f;
                if (c.a > 0.7f) c.a = 0.7f;
            }
            else
            {
                c.a -= Time.deltaTime * 2.0f;
                if (c.a < 0.0f) 
                {
                    criteriaPlacedImage.gameObject.SetActive(false);
                    c.a = 0.0f;
                }
            }

            criteriaPlacedImage.color = c;
        }

        if (criteriaCharmImage.gameObject.activeSelf)
        {
            Color c = criteriaCharmImage.color;

            if (charmActive)
            {
                c.a += Time.deltaTime * 2.0f;
                if (c.a > 0.7f) c.a = 0.7f;
            }
            else
            {
                c.a -= Time.deltaTime * 2.0f;
                if (c.a < 0.0f) 
                {
                    criteriaCharmImage.gameObject.SetActive(false);
                    c.a = 0.0f;
                }
            }

            criteriaCharmImage.color = c;
        }
    }

    public void HideAll()
    {
        // criteriaAnyItemImage is never faded by Update, so HideAll is the only code here that
        // hides it.
        lvUpImage.gameObject.SetActive(false);
        lvDownImage.gameObject.SetActive(false);
        criteriaPlacedImage.gameObject.SetActive(false);
        criteriaAnyItemImage.gameObject.SetActive(false);
        criteriaCharmImage.gameObject.SetActive(false);
        
        lvUpActive = false;
        // Alpha is reset to 0 so the next activation fades in from transparent.
        lvUpImage.color = new Color(1, 1, 1, 0);

        lvDownActive = false;
        lvDownImage.color = new Color(1, 1, 1, 0);

        placedActive = false;
        criteriaPlacedImage.color = new Color(1, 1, 1, 0);

        charmActive = false;
        criteriaCharmImage.color = new Color(1, 1, 1, 0);
    }

    /// <summary>
    /// Passing false leaves the sprite in place and lets Update fade the image out.
    /// </summary>
    public void SetActivePlaced(Sprite stoneTabletSprite, bool value)
    {
        placedActive = value;
        
        if(value)
        {
            criteriaPlacedImage.sprite = stoneTabletSprite;
            // Sizes the image to the new sprite's own pixel size.
            criteriaPlacedImage.SetNativeSize();
            criteriaPlacedImage.gameObject.SetActive(true);
        }
    }

    public void SetActiveCharm(bool value)
    {
        charmActive = value;

        if(value)
        {
            criteriaCharmImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows the criteria image immediately at 0.7 alpha without setting its flag, so Update sees
    /// the flag as false and fades it out again.
    /// </summary>
    public void FailCriteria(StoneTablet.CriteriaType type)
    {
        switch(type)
        {
            case StoneTablet.CriteriaType.AnyItem:
                // Only activated; neither its alpha nor a fade is handled anywhere else here.
                criteriaAnyItemImage.gameObject.SetActive(true);
                break;

            case StoneTablet.CriteriaType.OnlyCharm:
                // Jumps straight to 0.7 alpha and keeps the existing RGB.
                criteriaCharmImage.color = new Color(criteriaCharmImage.color.r, criteriaCharmImage.color.g, criteriaCharmImage.color.b, 0.7f);
                criteriaCharmImage.gameObject.SetActive(true);
                break;

            case StoneTablet.CriteriaType.Placed:
                criteriaPlacedImage.color = new Color(criteriaPlacedImage.color.r, criteriaPlacedImage.color.g, criteriaPlacedImage.color.b, 0.7f);
                criteriaPlacedImage.gameObject.SetActive(true);
                break;

            default:
                break;
        }
    }

    public void LVUpSetActive(bool value)
    {
        lvUpActive = value;
        
        if(value)
        {
            lvUpImage.gameObject.SetActive(true);
        }

        // The material is chosen on every call, even for false; a ColorblindMode option of 0 or
        // missing gives the normal material.
        if(OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
        {
            lvUpImage.material = lvUpMaterial;
        }
        else
        {
            lvUpImage.material = lvUpMaterial_Colorblind;
        }
    }

    public void LVDownSetActive(bool value)
    {
        lvDownActive = value;

        if(value)
        {
            lvDownImage.gameObject.SetActive(true);
        }
        
        if(OptionsBinding.Instance.Options.GetInt("ColorblindMode", 0) == 0)
        {
            lvDownImage.material = lvDownMaterial;
        }
        else
        {
            lvDownImage.material = lvDownMaterial_Colorblind;
        }
    }
}
