// Stand-in for UnityEngine.Playables, UnityEngine.Assertions and UnityEngine.Serialization, which project files import.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; private set; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception { public AssertionException(string message) : base(message) { } }

    public static class Assert
    {
        /// <summary>
        /// This stub always throws; Unity by default logs the failure unless Assert.raiseExceptions
        /// is set.
        /// </summary>
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException(message ?? "Assertion failed. Value was False"); }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
}
