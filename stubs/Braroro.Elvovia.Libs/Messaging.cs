// Stand-in for the maker's message broker: folder-backed queues, so separate processes share them.
// Send writes each message as JSON with its type name into <folder>/<queue>/; Subscribe polls the
// subscribed queues, raises MessageReceived with the object and removes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    /// <summary>
    /// Send writes each message under a .tmp name and then renames it to .json, so a poller only
    /// ever sees whole files. Poll handles files in name order, and names start with 20-digit UTC
    /// ticks, so older messages come first. Each subscribed queue has its own 500 ms timer, whose
    /// busy flag skips a tick while that queue's previous poll is still running.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(object message) => Message = message;
        public object Message { get; }
    }

    public interface IMessageBroker
    {
        event EventHandler<MessageEventArgs> MessageReceived;
        void Subscribe(IEnumerable<string> queues);
        bool Send(string queue, object message);
    }

    public class FolderMessageBroker : IMessageBroker, IDisposable
    {
        private class Envelope
        {
            public string Type { get; set; }
            public JsonElement Body { get; set; }
        }

        private readonly string folder;
        private readonly List<Timer> timers = new List<Timer>();

        public FolderMessageBroker(string folder) => this.folder = folder;

        public event EventHandler<MessageEventArgs> MessageReceived;

        public bool Send(string queue, object message)
        {
            try
            {
                var directory = Directory.CreateDirectory(Path.Combine(folder, queue)).FullName;
                var name = $"{DateTime.UtcNow.Ticks:D20}-{Guid.NewGuid():N}";
                var body = JsonSerializer.SerializeToElement(message, message.GetType());
                var temporary = Path.Combine(directory, name + ".tmp");
                File.WriteAllText(temporary, JsonSerializer.Serialize(new Envelope { Type = message.GetType().AssemblyQualifiedName, Body = body }));
                File.Move(temporary, Path.Combine(directory, name + ".json"));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Subscribe(IEnumerable<string> queues)
        {
            foreach (var queue in queues)
            {
                var directory = Directory.CreateDirectory(Path.Combine(folder, queue)).FullName;
                var busy = 0;
                timers.Add(new Timer(_ =>
                {
                    if (Interlocked.Exchange(ref busy, 1) == 1) return;
                    try { Poll(directory); } finally { busy = 0; }
                }, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500)));
            }
        }

        private void Poll(string directory)
        {
            foreach (var file in Directory.GetFiles(directory, "*.json").OrderBy(f => f))
            {
                // Taking the file by renaming it keeps two subscribers from handling one message.
                var taken = file + ".taken";
                try { File.Move(file, taken); } catch (IOException) { continue; }
                var envelope = JsonSerializer.Deserialize<Envelope>(File.ReadAllText(taken));
                var type = Type.GetType(envelope.Type);
                File.Delete(taken);
                if (type != null)
                    MessageReceived?.Invoke(this, new MessageEventArgs(envelope.Body.Deserialize(type)));
            }
        }

        public void Dispose() => timers.ForEach(t => t.Dispose());
    }
}
