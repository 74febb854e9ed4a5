/*
 * Transforms a value with an integer salt so that the reverse call restores it. Strings, ints and
 * enums are XORed with the salt. Doubles and floats are multiplied by the salt going forward and
 * by its reciprocal going back, and any other type is handed to a public method found by name
 * through reflection.
 */
using System;

namespace fenvivik.Helpers
{
    public class DefaultObfuscator<T> : Obfuscator<T>
    {
        public DefaultObfuscator()
        {
        }

        public T Obfuscate(T currentvalue, int salt, bool reverse = false) {
            var type = currentvalue.GetType();

            if (type == typeof(string)) {
                var intvalue = Convert.ToString(currentvalue);
                var storedvalue = new char[intvalue.Length];
                
                for (var i = 0; i < intvalue.Length; i++) {
                    // XOR is its own inverse, so this loop serves both directions and the reverse
                    // flag is not consulted.
                    storedvalue[i] = (char)(intvalue[i] ^ salt);
                }

                return (T)Convert.ChangeType(new string(storedvalue), type);
            }
            
            else if (type == typeof(int)) {
                return (T)(object)((int)Convert.ChangeType(currentvalue, typeof(int)) ^ salt);
            }
            else if (type == typeof(double)) {
                // With salt 4, the value 2.5 becomes 10, and the reverse path multiplies by 0.25
                // to give 2.5 again.
                return (T)(object)((double)Convert.ChangeType(currentvalue, typeof(double)) * (reverse ? 1d / salt : salt));
            }
            else if (type == typeof(float)) {
                return (T)(object)((float)Convert.ChangeType(currentvalue, typeof(float)) * (reverse ? 1f / salt : salt));
            }
            else if (type.BaseType == typeof(Enum)) {
                return (T)(object)((int)Convert.ChangeType(currentvalue, typeof(int)) ^ salt);
            }
            else {
                // The reflected method receives only the salt, so the reverse flag is not passed
                // on.
                return (T)currentvalue.GetType().GetMethod("Obfuscate").Invoke(currentvalue, new object[] {salt});
            }
        }

        public T Obfuscate(T currentvalue, int salt) {
            return Obfuscate(currentvalue, salt, false);
        }

        public T DeObfuscate(T Obfuscated, int randomvalue) {            
            return Obfuscate(Obfuscated, randomvalue, true);
        }

    }
}
