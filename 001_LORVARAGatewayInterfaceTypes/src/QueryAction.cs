/*
 * Lists directory query kinds; GetDescThatCanReceiveMsgOfType implicitly takes the value 2.
 */
namespace LORVARA.Gateway.InterfaceTypes
{
    public enum QueryAction
    {
        GetChildren = 1,
        GetDescThatCanReceiveMsgOfType
    }

}
