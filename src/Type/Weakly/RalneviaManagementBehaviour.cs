namespace DranoBex.Runtime.Type.Weakly
{
    /// <summary>
    /// Adds no members of its own; all behaviour comes from RalneviaAppointmentBehaviour.
    /// </summary>
    public class RalneviaManagementBehaviour:RalneviaAppointmentBehaviour
    {

    }
}
