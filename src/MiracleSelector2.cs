using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// A shrine offering a few miracles to choose one from: interacting opens the miracle panel with
/// the offer (rolled once, again on a reroll that spends a die); it is used up once a miracle is taken.
/// </summary>
[RequireComponent(typeof(Interactable))]
public class MiracleSelector2 : NetworkBehaviour, IRandomID
{
    public int choiceCount = 3;

    public int RandomID { get; set; }
    public bool IsUsed { get; private set; }

    private readonly List<MiracleMetadata> choices = new List<MiracleMetadata>();
    private System.Random random;
    private Interactable interactable;

    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        if (interactable) interactable.OnInteraction += HandleInteraction;
    }

    private void HandleInteraction(GameObject actor)
    {
        if (IsUsed || !actor) return;
        var controller = actor.GetComponent<MiracleController>();
        if (!controller) return;
        if (choices.Count == 0) Roll(controller);
        OpenPanel(controller);
    }

    /// <summary>Offers choiceCount different miracles the unit does not hold (tier None never).</summary>
    private void Roll(MiracleController controller)
    {
        if (random == null) random = new System.Random(RandomID);
        choices.Clear();
        var pool = MiracleDatabase.GetAll().FindAll(m => m.tier != MiracleTier.None && !controller.miracles.Exists(h => h && h.id == m.id));
        pool.Sort((a, b) => string.CompareOrdinal(a.id, b.id));
        while (pool.Count > 0 && choices.Count < choiceCount)
        {
            int idx = random.Next(pool.Count);
            choices.Add(new MiracleMetadata { id = pool[idx].id, instanceID = ItemDatabase.GenerateInstanceID(random) });
            pool.RemoveAt(idx);
        }
    }

    private void OpenPanel(MiracleController controller)
    {
        var panel = UIManager.Instance ? UIManager.Instance.GetElement<UI_MiraclePanel>() : null;
        if (!panel) return;
        panel.Open();
        panel.SetController(controller, choices.ToArray(), this);
    }

    public void RequestReroll(MiracleController controller)
    {
        var player = controller ? controller.UnitAvatar as PlayerAvatar : null;
        if (IsUsed || !player || player.rerollDice <= 0) return;
        player.AddDice(-1);
        Roll(controller);
        OpenPanel(controller);
    }

    public void HandleMiracleAcquired(MiracleController controller)
    {
        IsUsed = true;
        choices.Clear();
        if (interactable) interactable.enabled = false;
    }
}
