/*
 * Contract for an undo client: an opaque state object, equality and draft comparisons between
 * states, and draft and direction flags.
 */
using System;

namespace TitleEditorCS
{
    public interface IUnDoManClient
    {
        Object State { get; set; }
        bool IsEqual(Object state1, Object state2);
        bool Draft { get; set; }
        bool IsDraft(Object state1, Object state2);
        bool MoveForward { set; }
    }
}
