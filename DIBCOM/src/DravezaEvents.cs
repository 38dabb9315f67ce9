namespace DIBCOM
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The COM event interface that DIBCOM names as its source. DIBCOM tells the host of events
    /// by window messages and raises no COM events, so it has no members.
    /// </summary>
    [Guid("5B0D6C1E-7A43-4C55-9E1B-2F7D8A6C4E90")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DravezaEvents
    {
    }
}
