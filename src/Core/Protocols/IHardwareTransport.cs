/*
 * Contract for a device connection that, once Connect succeeds, polls in the background and pushes
 * each reading as a name-to-value dictionary through OnStateUpdated, reporting failures through
 * OnError.
 */
using System;

namespace DalsaNex.Core.Protocols
{
    public interface IHardwareTransport : IDisposable
    {
        bool Connect(Guid deviceId);
        void Disconnect();
        bool IsConnected { get; }

        void StartPolling();
        void StopPolling();
        System.Collections.Generic.List<string> GetAvailableInputs();

        event Action<System.Collections.Generic.Dictionary<string, int>>? OnStateUpdated;
        event Action<Exception>? OnError;
    }
}
