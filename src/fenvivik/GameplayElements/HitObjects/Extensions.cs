/*
 * Flag tests on hit-object and sound types: they are true when the two values share any set bit,
 * so a combined mask matches if any one of its flags is present.
 */
using System;

namespace fenvivik.GameplayElements.HitObjects
{
    public static class Extensions
    {
        public static bool IsType(this HitObjectType Type, HitObjectType type)
        {
            return (Type & type) > 0;
        }
        public static bool IsType(this HitObjectSoundType Type, HitObjectSoundType type)
        {
            return (Type & type) > 0;
        }
    }
}
