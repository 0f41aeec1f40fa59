/*
 * Collects the tasks for one combat action into per-phase queues, then chains them into a single
 * sequence. Each phase getter creates its collection on first request, so callers register tasks
 * only in the phases they need. GetSeqAll links the non-empty phases in a fixed turn order and
 * ends with the post-action tasks, which run together rather than one after another.
 */
using Svelto.Tasks;
using UnityEngine;

public class ActionSeqData
{
    SerialTaskCollection seqStartTurn;
    SerialTaskCollection seqStartAttack;
    SerialTaskCollection seqStartDefend;
    SerialTaskCollection seqAction;
    SerialTaskCollection seqEndAttack;
    SerialTaskCollection seqEndDefend;
    SerialTaskCollection seqOnDeath;
    ParallelTaskCollection seqPostAction;

    public ShipCombat activeShip;
    
    SerialTaskCollection  seqAll;

    /// <summary>
    /// Returns the same instance on every call, so tasks added through separate calls build up in
    /// one queue.
    /// </summary>
    public SerialTaskCollection GetSeqStartTurn()
    {
        if (seqStartTurn == null)
            seqStartTurn = new SerialTaskCollection();

        return seqStartTurn;
    }

    public SerialTaskCollection GetSeqStartAttack()
    {
        if (seqStartAttack == null)
            seqStartAttack = new SerialTaskCollection();

        return seqStartAttack;
    }

    public SerialTaskCollection GetSeqStartDefend()
    {
        if (seqStartDefend == null)
            seqStartDefend = new SerialTaskCollection();

        return seqStartDefend;
    }

    public SerialTaskCollection GetSeqAction()
    {
        if (seqAction == null)
            seqAction = new SerialTaskCollection();

        return seqAction;
    }

    public SerialTaskCollection GetSeqEndAttack()
    {
        if (seqEndAttack == null)
            seqEndAttack = new SerialTaskCollection();

        return seqEndAttack;
    }
    public SerialTaskCollection GetSeqEndDefend()
    {
        if (seqEndDefend == null)
            seqEndDefend = new SerialTaskCollection();

        return seqEndDefend;
    }

    public SerialTaskCollection GetSeqOnDeath()
    {
        if (seqOnDeath == null)
            seqOnDeath = new SerialTaskCollection();

        return seqOnDeath;
    }

    public ParallelTaskCollection GetSeqPostAction()
    {
        if (seqPostAction == null)
            seqPostAction = new ParallelTaskCollection();

        return seqPostAction;
    }
    
   

    public SerialTaskCollection GetSeqAll()
    {
        // The sequence is built only on the first call. Phases created or filled after that are
        // not added, and later calls return the stored sequence.
        if (seqAll == null)
        {
            seqAll = new SerialTaskCollection();

            // A phase that was never requested (still null) or has no registered tasks is left
            // out, so the sequence holds only phases with work.
            if (seqStartTurn != null && seqStartTurn.registeredTasks > 0)
                seqAll.Add(seqStartTurn);

            if (seqStartAttack != null && seqStartAttack.registeredTasks > 0)
                seqAll.Add(seqStartAttack);

            if (seqStartDefend != null && seqStartDefend.registeredTasks > 0)
                seqAll.Add(seqStartDefend);


            if (seqAction != null && seqAction.registeredTasks > 0)
                seqAll.Add(seqAction);

            if (seqEndAttack != null && seqEndAttack.registeredTasks > 0)
                seqAll.Add(seqEndAttack);
            if (seqEndDefend != null && seqEndDefend.registeredTasks > 0)
                seqAll.Add(seqEndDefend);

            if (seqOnDeath != null && seqOnDeath.registeredTasks > 0)
                seqAll.Add(seqOnDeath);

            // This phase is added last, so the post-action tasks start only after every earlier
            // phase has finished.
            if (seqPostAction != null && seqPostAction.registeredTasks > 0)
                seqAll.Add(seqPostAction);
        }

        return seqAll;
    }
}
