/*
 * Adds and removes listeners on a Unity EventTrigger, reusing an existing entry for an event type
 * when one exists.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public static class EventTriggerExtension
{
    /// <summary>
    /// <para>按钮 触发</para>
    /// <para>item.AddTrigger(EventTriggerType.PointerEnter, (data) => { OnItemPointerEnter(); });</para>
    /// <para>item.AddTrigger(EventTriggerType.PointerExit,  (data) => { OnItemPointerExit();  });</para>
    /// </summary>
    public static void AddTrigger(this EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> callback)
    {

        EventTrigger.Entry entry = null;

        // Takes the first entry with this event type, so repeated calls add listeners to one
        // shared entry instead of adding duplicate entries.
        for (var i = 0; i < trigger.triggers.Count; i++)
        {
            if (trigger.triggers[i].eventID == type)
            {
                entry = trigger.triggers[i];
                break;
            }
        }

        // No entry exists for this type yet, so one is created and registered on the trigger.
        if (entry == null)
        {
            entry = new EventTrigger.Entry();
            entry.eventID = type;
            trigger.triggers.Add(entry);
        }

        entry.callback.AddListener(callback);

    }


    public static void DelTrigger(this EventTrigger trigger, EventTriggerType type, UnityAction<BaseEventData> callback)
    {
        // Removes the callback from every entry of this type, covering triggers that hold several
        // entries for it; a callback that is not present is ignored.
        for (var i = 0; i < trigger.triggers.Count; i++)
        {
            var t = trigger.triggers[i];
            if (t.eventID == type)
            {
                t.callback.RemoveListener(callback);
            }
        }
    }
}
