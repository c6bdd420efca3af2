/*
 * Keeps a static registry keyed by string for each type T. Statics exist once per constructed
 * generic type, so every subclass of Manager<T> shares the same dictionary.
 */
using System;
using System.Collections.Generic;

namespace Talnetec.Glue {
    public class Manager<T> {
        protected static Dictionary<string, T> data = new Dictionary<string, T>();

        /// <summary>
        /// Throws on an absent key. Set overwrites freely, while Add throws on a key that is
        /// already present.
        /// </summary>
        public static T Get(string index) {
            if(data.ContainsKey(index)) return data[index];
            throw new Exception("manager: " + index + " bestaat helemaal niet, vuile griet!");
        }
        public static void Set(string index, T value) {
            data[index] = value;
        }

        public static void Add(string index, T value) {
            if(!data.ContainsKey(index)) {
                data[index] = value;
            } else {
                throw new Exception("manager: " + index + " is al geset, vuile slet!");
            }
        }

        public static bool ContainsKey(string key) {
            return data.ContainsKey(key);
        }
    }
}
