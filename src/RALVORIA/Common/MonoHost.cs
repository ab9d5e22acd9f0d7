/*
 * Creates a named GameObject carrying this component and keeps it across scene loads, giving
 * static code a host for running coroutines.
 */
using UnityEngine;

namespace RALVORIA.Common {
    public class MonoHost : MonoBehaviour {

        public static MonoHost GetNew(string mhName) {
            MonoHost mhost = new GameObject(mhName).AddComponent<MonoHost>();
            mhost.Init();
            return mhost;
        }

        public void Init() {
            DontDestroyOnLoad(this.gameObject);
        }

        public void Destroy() {
            Destroy(this.gameObject);
        }

    }
}
