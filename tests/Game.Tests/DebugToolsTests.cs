/*
 * Checks that a debug hook starts a puzzle state machine from the state marked as its entry, and
 * that calling the hook again neither restarts nor moves it. Two child behaviours are built, and
 * the first holds an unrelated state. The machine must therefore match the entry state asset
 * rather than take the first child.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DebugToolsTests : GameTest
    {
        [Fact]
        public void StateMachineTestingHookStartsTheMachineFromItsEntryStateOnce()
        {
            StateMachineTesting hook = null;
            BaseStateMachine<PiecesPuzzleEntity> machine = null;
            BaseStateBehaviour<PiecesPuzzleEntity> first = null, entryBehaviour = null;
            Engine.Build(() =>
            {
                var go = new GameObject("Puzzle");
                go.AddComponent<PiecesPuzzleEntity>();
                machine = go.AddComponent<BaseStateMachine<PiecesPuzzleEntity>>();
                var entry = Engine.CreateAsset<BaseStateSO>();
                // The first child holds a different state asset, so picking it would mean the
                // entry state was not used.
                first = new GameObject("Initialize").AddComponent<BaseStateBehaviour<PiecesPuzzleEntity>>();
                first.transform.SetParent(go.transform);
                Engine.SetField(first, "currentState", Engine.CreateAsset<BaseStateSO>());
                var other = new GameObject("Moving").AddComponent<BaseStateBehaviour<PiecesPuzzleEntity>>();
                other.transform.SetParent(go.transform);
                Engine.SetField(other, "currentState", entry);
                entryBehaviour = other;
                Engine.SetField(machine, "entryState", entry);
                hook = new GameObject("Debug").AddComponent<StateMachineTesting>();
                Engine.SetField(hook, "stateMachine", machine);
            });
            Engine.Step();
            // Building alone must leave the machine stopped until the hook is called.
            Assert.False(machine.IsRunning);

            hook.Testing();
            Assert.True(machine.IsRunning);
            Assert.Same(entryBehaviour, machine.CurrentStateBehaviour);
            // Starting must put the entry behaviour into its Initialize stage.
            Assert.Equal(CurrentBaseState.Initialize, Engine.GetField<CurrentBaseState>(entryBehaviour, "stateCurrently"));
            // A second call must keep the same current behaviour.
            hook.Testing();
            Assert.Same(entryBehaviour, machine.CurrentStateBehaviour);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
