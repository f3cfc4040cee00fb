using System;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace VSteerReceiver
{
    /// <summary>
    /// Receives the device's input snapshots: one UDP datagram per ControllerState, a JSON object
    /// whose names are the state's fields. Each state is handed to the callback on a background
    /// thread; a datagram that is not such JSON is skipped.
    /// </summary>
    public class UdpReceiver : IDisposable
    {
        /// <summary>
        /// The port the program listens on, on all local addresses.
        /// </summary>
        public const int DefaultPort = 5005;

        private static readonly JsonSerializerOptions JsonOpts = new() { IncludeFields = true };

        private readonly UdpClient _udp;
        private readonly CancellationTokenSource _cts = new();
        private readonly Action<ControllerState> _onState;

        public UdpReceiver(int port, Action<ControllerState> onState)
        {
            _onState = onState;
            _udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            Task.Run(ReceiveLoop);
        }

        private async Task ReceiveLoop()
        {
            while (true)
            {
                UdpReceiveResult datagram;
                try { datagram = await _udp.ReceiveAsync(_cts.Token); }
                catch when (_cts.IsCancellationRequested) { return; }

                ControllerState? state;
                try { state = JsonSerializer.Deserialize<ControllerState>(datagram.Buffer, JsonOpts); }
                catch (JsonException) { continue; }
                if (state != null) _onState(state);
            }
        }

        /// <summary>
        /// Stops receiving and frees the port.
        /// </summary>
        public void Dispose()
        {
            _cts.Cancel();
            _udp.Dispose();
        }
    }
}
