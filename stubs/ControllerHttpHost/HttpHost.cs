// Stand-in for the other end of the emulator's link (HttpCommunicationAdapter): serves the stand-in controllers
// (ControllerStandIn) over HTTP on 127.0.0.1 and carries the same characteristic writes and notifications a radio
// carries.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ControllerStandIn;
using Newtonsoft.Json;

namespace ControllerHttpHost
{
    /// <summary>
    /// GET controllers: the advertising controllers ({id: name}). Under controllers/{id}/: POST connect (409 when the
    /// controller refuses), POST disconnect, POST {service}/{characteristic} (a write, the bytes as body) and
    /// GET notifications, which waits up to 10 s for what the controller sent ([{Key: characteristic, Value: bytes}])
    /// and answers 410 once the link is closed.
    /// </summary>
    public class HttpHost : IDisposable
    {
        private static readonly TimeSpan PollTime = TimeSpan.FromSeconds(10);
        private readonly object _lock = new object();
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<Guid, ControllerDevice> _controllers;
        private readonly Dictionary<Guid, List<KeyValuePair<Guid, byte[]>>> _pending;
        private readonly HashSet<Guid> _open = new HashSet<Guid>();

        public HttpHost(IEnumerable<ControllerDevice> controllers, int port)
        {
            _controllers = controllers.ToDictionary(c => c.Id);
            _pending = _controllers.Keys.ToDictionary(id => id, id => new List<KeyValuePair<Guid, byte[]>>());
            foreach (var controller in _controllers.Values)
            {
                var id = controller.Id;
                controller.Notified += (service, characteristic, data) => Signal(() => _pending[id].Add(new KeyValuePair<Guid, byte[]>(characteristic, data)));
                controller.LinkClosed += () => Signal(() => _open.Remove(id));
            }

            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            try
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    _ = Task.Run(() => Answer(context));
                }
            }
            catch (Exception) when (!_listener.IsListening)
            {
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            var status = 200;
            object body = null;
            if (path.Length == 1)
            {
                body = _controllers.Values.Where(c => c.IsAdvertising).ToDictionary(c => c.Id, c => c.Name);
            }
            else if (!_controllers.TryGetValue(Guid.Parse(path[1]), out var controller))
            {
                status = 404;
            }
            else if (path.Length == 4)
            {
                var data = new MemoryStream();
                context.Request.InputStream.CopyTo(data);
                if (IsOpen(controller.Id))
                {
                    controller.Write(Guid.Parse(path[2]), Guid.Parse(path[3]), data.ToArray());
                }
                else
                {
                    status = 410;
                }
            }
            else if (path[2] == "connect")
            {
                status = controller.Connect() ? 200 : 409;
                if (status == 200)
                {
                    Signal(() =>
                    {
                        _pending[controller.Id].Clear();
                        _open.Add(controller.Id);
                    });
                }
            }
            else if (path[2] == "disconnect")
            {
                controller.Disconnect();
            }
            else
            {
                body = Poll(controller.Id);
                status = body == null ? 410 : 200;
            }

            var bytes = Encoding.UTF8.GetBytes(body == null ? "" : JsonConvert.SerializeObject(body));
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private bool IsOpen(Guid id)
        {
            lock (_lock)
            {
                return _open.Contains(id);
            }
        }

        // What the controller sent since the last poll, in order; null once the link is closed and all is sent.
        private List<KeyValuePair<Guid, byte[]>> Poll(Guid id)
        {
            lock (_lock)
            {
                if (_pending[id].Count == 0 && _open.Contains(id))
                {
                    Monitor.Wait(_lock, PollTime);
                }

                if (_pending[id].Count == 0 && !_open.Contains(id))
                {
                    return null;
                }

                var sent = _pending[id].ToList();
                _pending[id].Clear();
                return sent;
            }
        }

        private void Signal(Action change)
        {
            lock (_lock)
            {
                change();
                Monitor.PulseAll(_lock);
            }
        }
    }
}
