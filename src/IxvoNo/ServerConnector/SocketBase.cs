using IxvoNo.Common.Promises;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.ServerConnector
{
    /// <summary>
    /// one connection to the server, made by Run; read by Reader and written by Writer frame by frame, never blocking
    /// </summary>
    public abstract class SocketBase : MonoBehaviour
    {
        public abstract bool Connected { get; }

        public abstract int AvailableBytes { get; }

        /// <summary>
        /// the address picked by the last Run was the last of the list: known as soon as Run returns
        /// </summary>
        public bool LastServerInAddressesListReached { get; protected set; }

        public ServerConfig.Address ConnectedAddress { get; protected set; }

        /// <summary>
        /// connects to the address picked by the attempt number, in turn from the list
        /// </summary>
        public abstract IPromise Run(ServerConfig serverConfig, int attemptNumber, TestTools testTools);

        public abstract int Receive(byte[] buffer, int offset, int count);

        /// <summary>
        /// sends what the connection takes now; returns how many bytes it took
        /// </summary>
        public abstract int Send(byte[] buffer, int offset, int count);

        public virtual void Destroy()
        {
            // Removes only this component, not its game object, and Unity does it at the end of
            // the frame.
            Destroy(this);
        }

        protected ServerConfig.Address PickAddress(ServerConfig.Address[] addresses, int attemptNumber)
        {
            // Attempts walk round the list: with three addresses, attempts 0, 1, 2, 3 pick 0, 1,
            // 2, 0. An empty list throws DivideByZeroException.
            int index = attemptNumber % addresses.Length;
            // With a single address this is true on every attempt.
            LastServerInAddressesListReached = index == addresses.Length - 1;
            ConnectedAddress = addresses[index];
            return ConnectedAddress;
        }
    }
}
