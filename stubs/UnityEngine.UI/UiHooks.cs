// Stand-in for the engine's UI update: registers the input, tween and layout phases with the stand-in player loop.
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Hooks the UI into every frame, from the moment the assembly loads.</summary>
    internal static class UiHooks
    {
#pragma warning disable CA2255 // the stand-in's hooks must be on before any frame runs
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Register()
        {
            StandIn.Player.InputPhase += () =>
            {
                Input.Latch();
                PointerInput.Process();
            };
            StandIn.Player.TweenPhase += Pixelplacement.Tween.RunFrame;
            StandIn.Player.LayoutPhase += UiLayout.ApplyAll;
            StandIn.Player.OnReset += () =>
            {
                StandIn.Mouse.Reset();
                Input.Reset();
                PointerInput.Reset();
                EventSystem.ResetAll();
                Pixelplacement.TweenSystem.TweenBase.Running.Clear();
            };
        }
    }
}
