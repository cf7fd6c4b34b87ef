using System.Collections.Generic;
using UnityEngine;
using GameShared.Map;

/// <summary>
/// Undo history capped at 50 commands. current points at the last applied command. undoMore is
/// false once even the first command has been undone.
/// </summary>
internal class UndoRedoManager
{
    #region Private Fields
    /// <summary>
    /// Manages an ordered set of commands to allow for undos/redos
    /// </summary>

    private LinkedList<IToolCommand> commandQueue;
    private LinkedListNode<IToolCommand> current;
    private int maxCount = 50;
    private bool undoMore;
    private bool redoMore;
    #endregion

    #region Constructors
    public UndoRedoManager()
    {
        commandQueue = new LinkedList<IToolCommand>();
    }
    #endregion

    #region Queue Methods
    public void AddToQueue(IToolCommand toAdd)
    {
        // The oldest command is dropped only when the list is full and nothing is waiting to be
        // redone.
        if (commandQueue.Count == maxCount && commandQueue.Last == current)
        {
            commandQueue.RemoveFirst();
        }
        toAdd.Do();
        //If everything has been undone, start the queue over
        if (current == commandQueue.First && !undoMore)
        {
            commandQueue.Clear();
            commandQueue.AddLast(toAdd);
        }
        else if (current != commandQueue.Last)
        {
            removeFurtherEntries();
            commandQueue.AddAfter(current, toAdd);
        }
        else
        {
            commandQueue.AddLast(toAdd);
        }

        current = commandQueue.Last;

        undoMore = true;
        redoMore = false;
    }
    /// <summary>
    /// If an undo is followed by a new command (as opposed to a redo)
    /// then we must remove all "later" commands from the queue
    /// </summary>
    private void removeFurtherEntries()
    {
        while (commandQueue.Last != current)
        {
            commandQueue.RemoveLast();
        }
    }
    #endregion

    #region Undo and Redo Methods
    public void Undo()
    {
        if (!undoMore) return;

        // At the first node, current does not move, and undoMore marks that node as undone too.
        if (current != null && current != commandQueue.First)
        {
            current.Value.Undo();

            current = current.Previous;
        }
        //At the first element, need to hit undo one more time
        else if (current == commandQueue.First)
        {
            current.Value.Undo();
            undoMore = false;
        }
        redoMore = true;
    }

    public void Redo()
    {
        if (!redoMore) return;

        if (current.Next != null && undoMore)
        {
            current = current.Next;
            current.Value.Do();
            //At last element, no more redos
            if (current == commandQueue.Last)
            {
                redoMore = false;
            }
        }
        //At the end of the queue no need to increment current
        //Also, we may have moved to the end of the queue after an undo
        else if (current == commandQueue.First && !undoMore)
        {
            current.Value.Do();
        }
        undoMore = true;
    }
    #endregion
}
