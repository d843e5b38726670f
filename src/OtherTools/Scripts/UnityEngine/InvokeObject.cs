/*
 * Pairs a method name with an IEnumerator in a small value type that only stores the two.
 */
using UnityEngine;
using System.Collections;

namespace UnityEngine {
    internal struct InvokeObject {
        public string method;
        public IEnumerator enumerator;

        public InvokeObject(string method, IEnumerator enumerator) {
            this.method = method;
            this.enumerator = enumerator;
        }
    }
}
