// Quick login on the title screen: the button beside the start button, its dialog, the server's status (asked of a
// UDP socket on this machine) and the join; -rdy-autologin in a run of the game program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RunasDeYggdrasil.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RunasDeYggdrasil.Tests
{
    /// <summary>
    /// A game server's query port on 127.0.0.1: answers the server-info query with a challenge, then with the info
    /// (protocol 17, the name). It listens on a free port; the game's port is the one below it.
    /// </summary>
    internal sealed class LocalServerInfo : IDisposable
    {
        private readonly UdpClient _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly Thread _thread;
        public readonly List<byte[]> Received = new List<byte[]>();

        public LocalServerInfo(string name)
        {
            byte[] challenge = { 0xFF, 0xFF, 0xFF, 0xFF, 0x41, 1, 2, 3, 4 };
            byte[] info = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0x49, 0x11 }.Concat(Encoding.UTF8.GetBytes(name + "\0map\0")).ToArray();
            _thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        IPEndPoint from = null;
                        byte[] request = _socket.Receive(ref from);
                        lock (Received) Received.Add(request);
                        byte[] reply = request.Length > 25 ? info : challenge; // the plain query, then the one with the challenge
                        _socket.Send(reply, reply.Length, from);
                    }
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                }
            }) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>The game's address this socket answers for: the query port minus one.</summary>
        public string GameAddress => "127.0.0.1:" + (((IPEndPoint)_socket.Client.LocalEndPoint).Port - 1);

        public void Dispose() => _socket.Dispose();
    }

    [Collection("World")]
    public class UiQuickLoginTests
    {
        private readonly World _world;

        public UiQuickLoginTests(WorldFixture fixture) => _world = fixture.World;

        private static ModConfig Options => Plugin.Settings;

        /// <summary>Runs frames until the condition holds (the status query runs on its own thread, in real time).</summary>
        private static void FramesUntil(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 5000)
            {
                EngineLoop.Frame();
                Thread.Sleep(5);
            }
            Assert.True(condition());
        }

        [Fact]
        public void TheButtonOpensTheDialogSavesTheServerShowsItsStatusAndJoinsIt()
        {
            FejdStartup menu = null;
            try
            {
                Options.LoginRapidoEndereco.Value = "";
                Options.LoginRapidoSenha.Value = "";
                _world.Execute("menu");
                menu = FejdStartup.instance;
                Transform element = menu.m_mainMenu.transform.Find("RdY_LoginRapido");
                var corners = new Vector3[4];
                ((RectTransform)menu.m_startButton.transform).GetWorldCorners(corners);
                Assert.Equal(corners[2] + new Vector3(40f, 0f, 0f), element.position); // 40 px right of the start button's top
                TMP_Text label = element.Find("Server/Text").GetComponent<TMP_Text>();
                Image dot = element.Find("Server/Status").GetComponent<Image>();
                Assert.Equal("Click to add your server", label.text);

                // No address: a click opens the dialog; typed into, OK saves a bare host with the game's port. Its
                // query port here is held by a socket that never answers.
                using var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2457));
                _world.Execute("click Quick Login");
                Assert.True(QuickLoginDialog.IsOpen);
                _world.Execute("click OK"); // with no address typed the window stays and asks for one
                Assert.True(QuickLoginDialog.IsOpen);
                Assert.Contains(_world.Execute("ui"), l => l == "text GUI/RdY_LoginRapidoJanela/Janela/Text: Type the server address.");
                _world.Execute("click 127.0.0.1:2456"); // the address field (its hint)
                _world.Execute("type 127.0.0.1");
                _world.Execute("click Leave empty to type it when joining");
                _world.Execute("type s3cret");
                _world.Execute("click OK");
                Assert.False(QuickLoginDialog.IsOpen);
                Assert.Equal("127.0.0.1:2456", Options.LoginRapidoEndereco.Value);
                Assert.Equal("s3cret", Options.LoginRapidoSenha.Value);

                // Nothing answers there: offline, red.
                FramesUntil(() => QuickLogin.Status == -1);
                Assert.True(silent.Available > 0); // the query came
                EngineLoop.Frame();
                Assert.Equal("Server offline", label.text);
                Assert.Equal(new Color(0.85f, 0.25f, 0.25f), dot.color);

                // A server that answers: its name, green (the address changed through the dialog, by a right click).
                using var server = new LocalServerInfo("Midgard Test");
                _world.Execute("click Quick Login right");
                TMP_InputField address = QuickLoginDialog_Field();
                address.text = server.GameAddress;
                _world.Execute("click OK");
                FramesUntil(() => QuickLogin.Status == 1);
                EngineLoop.Frame();
                Assert.Equal("Midgard Test", label.text);
                Assert.Equal(new Color(0.3f, 0.85f, 0.35f), dot.color);
                Assert.Equal(2, server.Received.Count);
                Assert.Equal("\xFF\xFF\xFF\xFFTSource Engine Query\0", Encoding.Latin1.GetString(server.Received[0]));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, server.Received[1].Skip(25));

                // With an address, a click joins that server with the saved password.
                FejdStartup.ServerPassword = "";
                _world.Execute("click Quick Login");
                Assert.Equal("s3cret", FejdStartup.ServerPassword);
                Assert.Equal(server.GameAddress, menu.m_queuedJoinServer.ToString());
                Assert.True(menu.m_characterSelectScreen.activeSelf);
                Assert.False(menu.m_characterStarted); // no -rdy-autologin here: the player picks the character
            }
            finally
            {
                Options.LoginRapidoEndereco.Value = "";
                Options.LoginRapidoSenha.Value = "";
                FejdStartup.ServerPassword = "";
                QuickLoginDialog.Close();
                menu?.OnSelelectCharacterBack();
                _world.Execute("menu close");
            }
        }

        /// <summary>
        /// The game program started with -rdy-autologin, its quick login address already in its options: once the
        /// server answers, the title screen joins it and starts the character, once.
        /// </summary>
        [Fact]
        public void AutoLoginJoinsTheServerOnceWhenItAnswers()
        {
            using var server = new LocalServerInfo("Midgard Test");
            string folder = Path.Combine(Path.GetTempPath(), "rdy-autologin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "zenlatix.runasdeyggdrasil.cfg"),
                "[10 - Quick login]\nAddress = " + server.GameAddress + "\n");
            using Process game = WorldFixture.StartProgram(folder, "-rdy-autologin");
            try
            {
                game.StandardInput.WriteLine("menu");
                game.StandardInput.Flush();
                var clock = Stopwatch.StartNew();
                while (server.Received.Count < 2 && clock.ElapsedMilliseconds < 30000) Thread.Sleep(20);
                Thread.Sleep(200); // the answer reaches the game
                // A line the program does not know ends each part of the output.
                foreach (string line in new[] { "wait 0.1", "ui", "part1", "wait 1", "ui", "part2", "menu", "wait 1", "ui", "quit" })
                    game.StandardInput.WriteLine(line);
                game.StandardInput.Close();
                string[] output = game.StandardOutput.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
                Assert.True(game.WaitForExit(30000));

                string[] Part(int n) => string.Join("\n", output).Split("unknown command: part")[n].Split('\n')
                    .Where(l => l.Contains("GUI/FejdStartup/")).ToArray();
                Assert.Contains("text GUI/FejdStartup/CharacterSelection/ServerName: " + server.GameAddress, Part(0));
                Assert.Empty(Part(1)); // the character started: the title screen is gone
                Assert.Contains("text GUI/FejdStartup/Menu/RdY_LoginRapido/Server/Text: Midgard Test", Part(2));
                Assert.DoesNotContain(Part(2), l => l.Contains("CharacterSelection")); // and it does not join again
            }
            finally
            {
                if (!game.HasExited) game.Kill();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The dialog's address field (the first of its two fields).</summary>
        private static TMP_InputField QuickLoginDialog_Field() =>
            UnityEngine.Object.FindObjectsOfType<TMP_InputField>().First(f => f.transform.parent.name == "Janela" && f.contentType != TMP_InputField.ContentType.Password);
    }
}
