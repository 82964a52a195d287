/// <summary>
/// Parameterless bool predicate serving as an FSM transition criterion.
/// </summary>
public delegate bool FSMTransitionCriteria();
