/*
 * Tests of Scp uploads to the local SSH server, checking both the file that arrives and the order
 * of the events raised. Run collects the progress, IO-exception and thread-end callbacks into one
 * locked list. It starts TheadProc on a new thread with the end delegate and blocks until that
 * delegate fires or 30 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Tamir.SharpSsh;
using Xunit;

namespace Draberia.Tests
{
    // Needs the test SSH server of stubs/Tamir.SharpSsh/test-sshd.sh (127.0.0.1:22, montana/montana).
    public class ScpTests
    {
        // Runs TheadProc on its own thread, as Form1 does, and returns the events in the order they came.
        private static List<string> Run(Scp scp, object info)
        {
            var events = new List<string>();
            var done = new ManualResetEvent(false);
            // Callbacks run on the transfer thread, so every add to the shared list happens under
            // its lock.
            scp.OnTransferProgress += (tag, src, dst, sent, total, msg) => { lock (events) events.Add("progress " + sent + "/" + total); };
            // A mismatched Tag or DownLoadInfo records different text, which then fails the
            // exact-match checks later.
            scp.OnTransferIoException += tag => { lock (events) events.Add(tag == scp ? "io" : "io with wrong tag"); };
            Scp.ThreadEndDelegate end = data => { lock (events) events.Add(data == info ? "end" : "end with wrong data"); done.Set(); };
            scp.Tag = scp;
            scp.DownLoadInfo = info;
            // TheadProc receives the end delegate as its thread start argument.
            new Thread(scp.TheadProc).Start(end);
            Assert.True(done.WaitOne(30000));
            return events;
        }

        [Fact]
        public void ScpUpload_FileArrives_ProgressAddsUp_ThenThreadEnd()
        {
            var data = new byte[100000];
            new Random(7).NextBytes(data);
            string src = Path.GetTempFileName();
            File.WriteAllBytes(src, data);
            string name = "scp-" + Guid.NewGuid().ToString("N") + ".bin";
            var scp = new Scp("127.0.0.1", "montana", "montana") { Source = src, Destination = "../montana/" + name };

            var events = Run(scp, new object());
            scp.Close();

            Assert.Equal("end", events[events.Count - 1]);
            Assert.DoesNotContain("io", events);
            int sent = 0;
            // Every event before the last is progress with the file length as its total. Splitting
            // "progress 512/100000" on space and slash puts the sent count at index 1.
            foreach (string e in events.GetRange(0, events.Count - 1))
            {
                Assert.EndsWith("/" + data.Length, e);
                sent += int.Parse(e.Split(' ', '/')[1]);
            }
            // The per-event counts must add up to the whole file, so each event reports one chunk,
            // not a running total.
            Assert.Equal(data.Length, sent);
            // The uploaded copy is read straight from montana's home folder on this machine.
            Assert.Equal(data, File.ReadAllBytes("/home/montana/" + name));
            File.Delete("/home/montana/" + name);
            File.Delete(src);
        }

        [Fact]
        public void ScpUpload_RemoteFolderMissing_RaisesIoException_ThenThreadEnd()
        {
            string src = Path.GetTempFileName();
            File.WriteAllText(src, "x");
            var scp = new Scp("127.0.0.1", "montana", "montana") { Source = src, Destination = "no-such-folder/file.bin" };

            var events = Run(scp, new object());
            scp.Close();
            File.Delete(src);

            // A missing remote folder gives exactly one IO exception followed by the end callback,
            // with no progress events in between.
            Assert.Equal(new[] { "io", "end" }, events);
        }
    }
}
