/// <summary>
/// The lines of the grass town's first event, in the order of ep2SpeechBubbleTexts; each value is
/// used as an index into it.
/// </summary>
public enum AskardEP2Say
{
    EPC_Conquer_Speach_01 = 0,
    EPC_Conquer_Speach_02,
    EPC_Conquer_Speach_03,
    EPC_Conquer_Speach_04
}
