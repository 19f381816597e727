namespace Step.Model.DTOModels
{
    /// <summary>
    /// A message sent to the clients through Redis.
    /// </summary>
    public class DTOMessageModel
    {
    }
}
