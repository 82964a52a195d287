/// <summary>
/// Steps of the chapter 1 ending execution scene, held as an int in
/// Chapter1EndCutSceneAskardObj.executionState. CircleFxCreated, Drain and DrainEnd each move on
/// to the value after them, so the pairs must stay adjacent.
/// </summary>
public enum EChapter1EndCutSceneState
{
    None = 0,
    CircleFxCreated,
    CatchFxCreated,
    Drain,
    Draining,
    DrainEnd,
    DrainEnding
}
