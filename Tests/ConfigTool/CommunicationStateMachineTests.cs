/*
 * Exercises the configuration tool's connection state machine. MoveNext takes a command, moves to
 * the next state and returns it. SetOnStateAction registers a callback that runs on entering a
 * state. GetLastState reports the state before the current one. The tests trace a full connect,
 * request, send and disconnect cycle, then the emulation branch, then commands that the current
 * state does not allow, which throw.
 */
using System;
using System.Collections.Generic;
using ConfigToolGUI;
using NUnit.Framework;

namespace WelvoVia.Tests.ConfigTool
{
    [TestFixture, Timeout(10000)]
    public class CommunicationStateMachineTests
    {
        [Test]
        public void ConnectionLifecycleRunsEachStatesActionAfterTheStateIsSet()
        {
            var machine = new CommunicationStateMachine();
            var seen = new List<string>();
            // An action is registered for every state. Each action records the state it was set
            // for next to the state the machine reports while running it.
            foreach (CommunicationState state in Enum.GetValues(typeof(CommunicationState)))
            {
                var entered = state;
                machine.SetOnStateAction(state, () => seen.Add(entered + "=" + machine.GetCurrentState()));
            }

            // Start leads to Disconnected, FindPort to PortFound and Connect to Connected, as the
            // recorded list shows.
            machine.MoveNext(CommunicationCommand.Start);
            machine.MoveNext(CommunicationCommand.FindPort);
            machine.MoveNext(CommunicationCommand.Connect);
            // RequestFirst and Send each lead to a busy state, which Connect leaves to go back to
            // Connected.
            machine.MoveNext(CommunicationCommand.RequestFirst);
            machine.MoveNext(CommunicationCommand.Connect);
            machine.MoveNext(CommunicationCommand.Send);
            machine.MoveNext(CommunicationCommand.Connect);
            machine.MoveNext(CommunicationCommand.Disconnect);
            // Stop from Disconnected returns Idle.
            Assert.AreEqual(CommunicationState.Idle, machine.MoveNext(CommunicationCommand.Stop));

            // Both halves of every entry are equal, so the current state is already set when its
            // action runs.
            CollectionAssert.AreEqual(new[]
            {
                "Disconnected=Disconnected", "PortFound=PortFound", "Connected=Connected", "FirstRequesting=FirstRequesting",
                "Connected=Connected", "Sending=Sending", "Connected=Connected", "Disconnected=Disconnected", "Idle=Idle"
            }, seen);
            // After Stop, the last state is Disconnected, the state Idle was entered from.
            Assert.AreEqual(CommunicationState.Disconnected, machine.GetLastState());
        }

        [Test]
        public void EmulationCanBeLeftByDisconnectOrByAFoundDevice()
        {
            var machine = new CommunicationStateMachine();
            machine.MoveNext(CommunicationCommand.Start);
            // Emulate from Disconnected gives Emulated.
            Assert.AreEqual(CommunicationState.Emulated, machine.MoveNext(CommunicationCommand.Emulate));
            Assert.AreEqual(CommunicationState.Disconnected, machine.MoveNext(CommunicationCommand.Disconnect));
            machine.MoveNext(CommunicationCommand.Emulate);
            // From Emulated, FindPort leads straight to PortFound without a Disconnect first.
            Assert.AreEqual(CommunicationState.PortFound, machine.MoveNext(CommunicationCommand.FindPort));
        }

        [Test]
        public void UnlistedCommandThrowsAndKeepsTheStateWithoutRunningAnAction()
        {
            var machine = new CommunicationStateMachine();
            var actions = 0;
            // Counts entries into ManualRequesting, which the refused command must not trigger.
            machine.SetOnStateAction(CommunicationState.ManualRequesting, () => actions++);
            machine.MoveNext(CommunicationCommand.Start);
            machine.MoveNext(CommunicationCommand.FindPort);
            machine.MoveNext(CommunicationCommand.Connect);
            machine.MoveNext(CommunicationCommand.Send);

            // A busy state must go back to Connected before a new request.
            Assert.Throws<Exception>(() => machine.MoveNext(CommunicationCommand.RequestManualy));
            // The refused command leaves both the current and the last state at Sending.
            Assert.AreEqual(CommunicationState.Sending, machine.GetCurrentState());
            Assert.AreEqual(CommunicationState.Sending, machine.GetLastState());
            Assert.AreEqual(0, actions);
            // Idle cannot be reached while a device is connected.
            machine.MoveNext(CommunicationCommand.Connect);
            Assert.Throws<Exception>(() => machine.MoveNext(CommunicationCommand.Stop));
        }
    }
}
