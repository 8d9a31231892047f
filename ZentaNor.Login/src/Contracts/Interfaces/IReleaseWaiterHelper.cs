namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IReleaseWaiterHelper
    {
        /// <summary>Ends the current waits of the IWaiter.</summary>
        void ReleaseWaiter();
    }
}
