/*
 * Binds a horizontal selection box to an integer option stored under optionKey. OnEnable
 * subscribes, loads the stored value (defaultValue if it is absent) and sets the box without
 * firing the handler. Each change then updates the label and writes the index back.
 */
using UnityEngine;

public class UI_OptionBox_Common_Integer : MonoBehaviour
{
   public string optionKey = "PartyMemberFX";
   public UI_LocalizationStringText valueText;
   public int defaultValue = 0;
   public LocalizedString[] valueDescriptions = new LocalizedString[0];
   public UI_HorizontalSelectionBox box;

   private void OnEnable()
   {
      box.OnValueChanged += HandleValueChanged;

      // The stored integer is used directly as an index into valueDescriptions, so it must lie
      // from 0 to the array length minus one.
      var value = OptionsBinding.Instance.Options.GetInt(optionKey, defaultValue);
      box.ChangeValueWithoutNotify(value);
      valueText.UpdateKey(valueDescriptions[value].key);
   }
   
   private void OnDisable()
   {
      box.OnValueChanged -= HandleValueChanged;
   }

   private void HandleValueChanged(int idx)
   {
      valueText.UpdateKey(valueDescriptions[idx].key);

      OptionsBinding.Instance.Options[optionKey] = idx;
   }
}
