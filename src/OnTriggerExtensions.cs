/// <summary>
/// Fires an OnTriggerInteraction that may be unset: an inspector field left empty does nothing.
/// </summary>
public static class OnTriggerExtensions
{
    public static void Trigger(this OnTriggerInteraction trigger)
    {
        if (trigger != null)
            trigger.OnTrigger(false);
    }

    public static void TriggerInstant(this OnTriggerInteraction trigger)
    {
        if (trigger != null)
            trigger.OnTrigger(true);
    }
}
