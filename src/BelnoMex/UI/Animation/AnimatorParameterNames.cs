/*
 * Caches Animator hash ids for the Visible bool and the Show and Hide triggers, computed once from
 * the nested string constants, so callers can pass ints instead of hashing names on every call.
 */
using UnityEngine;

namespace BelnoMex.UI.Animation
{
    public static class AnimatorParameterNames
    {
        public static class Bool
        {
            public static int Visible = Animator.StringToHash(Strings.Visible);

            /// <summary>
            /// The raw names are const strings, so they can be used where C# requires a
            /// compile-time constant.
            /// </summary>
            public static class Strings
            {
                public const string Visible = "Visible";
            }
        }

        public static class Trigger
        {
            public static int Show = Animator.StringToHash(Strings.Show);
            public static int Hide = Animator.StringToHash(Strings.Hide);

            public static class Strings
            {
                public const string Show = "Show";
                public const string Hide = "Hide";
            }
        }
    }
}
