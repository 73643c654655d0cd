/*
 * Runs one round trip against a radio. OnEvent pushes LLCommunicator events into a blocking queue,
 * and WaitFor pulls from that queue until the wanted status arrives or the step's time runs out. A
 * failed step throws TimeoutException, which Main turns into exit code 1. The finally block
 * destroys the communicator singleton however Main ends.
 */
using System;
using System.Collections.Concurrent;
using NorraVio.Shared;
using NorraVio.Utility;

namespace NorraVio.Example
{
    /// <summary>
    /// Finds a device, connects to it, sends it a VSCmdReq, prints the packet that comes back and
    /// disconnects.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// A limit for each step, not for the whole run.
        /// </summary>
        private static readonly TimeSpan StepTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Filled by OnEvent on whichever thread raises the event, and drained by WaitFor on the
        /// main thread.
        /// </summary>
        private static readonly BlockingCollection<LLCommunicatorEventArgs> events = new BlockingCollection<LLCommunicatorEventArgs>();

        public static int Main()
        {
            LLCommunicator communicator = LLCommunicator.Instance;
            communicator.OnLLCommunicatorEvent += OnEvent;
            var received = new BlockingCollection<VSCmdReq>();
            // Registered before Open so that a reply arriving early is not missed.
            communicator.ProtocolInUse.RegisterReceivePacketEvent<VSCmdReq>(received.Add);
            try
            {
                communicator.Open();
                // Takes whichever device the communicator reports first.
                LLCommunicatorEventArgs found = WaitFor(LLCommunicatorEventArgs.Status.DeviceFound, "no device was found");

                communicator.Connect(found.Discovery.Address);
                WaitFor(LLCommunicatorEventArgs.Status.Connected, "the connection timed out");

                var command = new VSCmdReq { myCommand = 1, myVolume_perc = 50 };
                command.myConfig.myUserConfig = new VSUserConfig { myUSP = 80, myLSP = 40 };
                communicator.ProtocolInUse.SendPacket(command);
                VSCmdReq back;
                if (!received.TryTake(out back, StepTimeout))
                {
                    throw new TimeoutException("no packet came back");
                }
                Console.WriteLine("Received VSCmdReq: command {0}, volume {1}%, USP {2}, LSP {3}",
                    back.myCommand, back.myVolume_perc, back.myConfig.myUserConfig.myUSP, back.myConfig.myUserConfig.myLSP);

                communicator.Disconnect();
                WaitFor(LLCommunicatorEventArgs.Status.Disconnected, "the disconnection timed out");
                return 0;
            }
            catch (TimeoutException e)
            {
                Console.Error.WriteLine("Failed: " + e.Message);
                return 1;
            }
            finally
            {
                // Runs on success, on timeout and on any other exception; exceptions other than
                // TimeoutException still propagate afterwards.
                LLCommunicator.DestroyInstance();
            }
        }

        private static void OnEvent(object sender, LLCommunicatorEventArgs args)
        {
            string detail = string.Empty;
            // Discovery and Received stay null for events whose constructor does not set them.
            if (args.Discovery != null)
            {
                detail = string.Format(" {0} {1} serial {2}", args.Discovery.Address, args.Discovery.DeviceType, args.Discovery.SerialNumber);
            }
            else if (args.Received != null)
            {
                detail = " " + BitConverter.ToString(args.Received);
            }
            Console.WriteLine("Event: " + args.Type + detail);
            events.Add(args);
        }

        private static LLCommunicatorEventArgs WaitFor(LLCommunicatorEventArgs.Status type, string failure)
        {
            // One deadline per call, so a stream of events of other types cannot stretch the wait
            // past StepTimeout.
            DateTime until = DateTime.UtcNow + StepTimeout;
            LLCommunicatorEventArgs args;
            TimeSpan left;
            // Each TryTake waits only for the time left. It returns false when nothing arrives in
            // time, which ends the loop and leads to the throw.
            while ((left = until - DateTime.UtcNow) > TimeSpan.Zero && events.TryTake(out args, left))
            {
                // Events of other types are taken off the queue and lost, so a later WaitFor
                // cannot see them.
                if (args.Type == type)
                {
                    return args;
                }
            }
            throw new TimeoutException(failure);
        }
    }
}
