// Stands in for CodeStage Anti-Cheat Toolkit's detectors (CodeStage.AntiCheat.Detectors).
// StartDetection keeps the callback; nothing is ever detected here, so it is never called.
using System;

namespace CodeStage.AntiCheat.Detectors
{
    public static class SpeedHackDetector
    {
        private static Action detected;

        public static void StartDetection(Action callback) { detected = callback; }
    }

    public static class ObscuredCheatingDetector
    {
        private static Action detected;

        public static void StartDetection(Action callback) { detected = callback; }
    }
}
