namespace WelvoVia.Centaur
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using WelvoVia.Centaur.ModuleRequests;
    using WelvoVia.TCPServer;

    /// <summary>
    /// Serves one UI client. Wire format, UTF-8, one line each: a request is its type name, a space
    /// and its JSON; a response or broadcast is the event name, a space and its JSON.
    /// </summary>
    public class UIClientHandler : TCPClientHandlerBase
    {
        /// <summary>
        /// JSON of the wire: enums by name, text unescaped but for quotes, backslashes and control
        /// characters (so one message stays one line); a class without a parameterless constructor is made
        /// with default arguments and then filled from its properties.
        /// </summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() },
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            ReferenceHandler = ReferenceHandler.IgnoreCycles,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { CreateWithDefaultArguments } },
        };

        private readonly IUIRequestHandler requestHandler;

        private readonly ConcurrentQueue<string> broadCasts = new ConcurrentQueue<string>();

        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();

        private readonly StringBuilder received = new StringBuilder();

        private readonly TimeSpan timeout;

        private DateTime lastActivity = DateTime.Now;

        public UIClientHandler(TcpClient clientSocket, uint clientID, TimeSpan timeout)
            : base(clientSocket, clientID)
        {
            this.timeout = timeout;
            this.requestHandler = InterfaceFactory.GetUserInterface(this);
        }

        /// <summary>
        /// Queues a broadcast line (see <see cref="Format"/>) for this client.
        /// </summary>
        public void QueueBroadCast(string line)
        {
            this.broadCasts.Enqueue(line);
        }

        public override void SendBroadCastData()
        {
            string line;
            while (this.Alive && this.broadCasts.TryDequeue(out line))
            {
                this.Send(line);
            }
        }

        /// <summary>
        /// Makes the line of a response or broadcast: the event name, a space and the data's JSON.
        /// </summary>
        public static string Format(EventType eventType, object data)
        {
            return eventType + " " + JsonSerializer.Serialize(data, data == null ? typeof(object) : data.GetType(), JsonOptions);
        }

        /// <summary>
        /// Reads one request line: the type name of a <see cref="ClientRequestBase"/> subclass,
        /// then its JSON (may be left out).
        /// </summary>
        public static ClientRequestBase ParseRequest(string line)
        {
            int space = line.IndexOf(' ');
            string typeName = space < 0 ? line : line.Substring(0, space);
            string json = space < 0 ? "{}" : line.Substring(space + 1);
            Type type = typeof(ClientRequestBase).Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == typeName && !t.IsAbstract && typeof(ClientRequestBase).IsAssignableFrom(t));
            if (type == null)
            {
                throw new InvalidRequestException(RequestErrorType.OperationNotSupported, "Unknown request '" + typeName + "'.");
            }

            return (ClientRequestBase)JsonSerializer.Deserialize(json, type, JsonOptions);
        }

        protected override bool IsClientTimedOut()
        {
            return DateTime.Now - this.lastActivity > this.timeout;
        }

        protected override bool ProcessDataReceived(byte[] rxBytes, int rxByteCount)
        {
            this.lastActivity = DateTime.Now;
            char[] chars = new char[this.decoder.GetCharCount(rxBytes, 0, rxByteCount)];
            this.decoder.GetChars(rxBytes, 0, rxByteCount, chars, 0);
            this.received.Append(chars);

            string text = this.received.ToString();
            int newLine;
            while ((newLine = text.IndexOf('\n')) >= 0 && this.Alive)
            {
                string line = text.Substring(0, newLine).TrimEnd('\r');
                text = text.Substring(newLine + 1);
                if (line.Length > 0)
                {
                    this.HandleLine(line);
                }
            }

            this.received.Clear().Append(text);
            return true;
        }

        private static void CreateWithDefaultArguments(JsonTypeInfo info)
        {
            if (info.Kind == JsonTypeInfoKind.Object && !info.Type.IsAbstract && info.Type.GetConstructor(Type.EmptyTypes) == null && info.Type.GetConstructors().Length > 0)
            {
                System.Reflection.ConstructorInfo constructor = info.Type.GetConstructors()[0];
                object[] arguments = constructor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                info.CreateObject = () => constructor.Invoke(arguments);
            }
        }

        private void HandleLine(string line)
        {
            ClientRequestBase request = null;
            try
            {
                request = ParseRequest(line);
                request.RequesterID = this.ClientID;
                request.Requester = this;
                request.Validate();
                if (!(request is ExitRequest))
                {
                    this.requestHandler.HandleClientRequest(ref request);
                }

                this.Send(Format(request.ResponseEvent, request.GetResponse()));
            }
            catch (Exception ex)
            {
                // Also a line that is not a request, or a module's own failure, is answered.
                InvalidRequestException invalid = ex as InvalidRequestException;
                EventType errorEvent = EventType.RequestError;
                if (request != null)
                {
                    request.SetErrorResponseType();
                    errorEvent = request.ResponseEvent;
                }

                this.Send(Format(errorEvent, new { ErrorType = invalid != null ? invalid.ErrorType : RequestErrorType.OtherError, ex.Message }));
            }

            if (request is ExitRequest)
            {
                this.Close();
            }
        }

        private void Send(string line)
        {
            try
            {
                this.WriteLineToClient(line);
            }
            catch (IOException)
            {
                this.Close();
            }
            catch (ObjectDisposedException)
            {
                this.Close();
            }
        }
    }
}
