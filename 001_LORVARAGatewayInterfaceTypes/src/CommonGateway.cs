namespace LORVARA.Gateway.InterfaceTypes
{
    /// <summary>
    /// Base class of the gateway's COM-visible components, such as ELNETOR's PrePopulate.
    /// </summary>
    public class CommonGateway
    {
    }
}
