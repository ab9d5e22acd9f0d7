// Stand-in for Unity's AndroidJavaObject/AndroidJavaClass off Android: there is no Java VM, so building one
// throws, as Unity does on a non-Android player.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        protected AndroidJavaObject() { throw new PlatformNotSupportedException("AndroidJavaObject needs Android (no Java VM)"); }
        public AndroidJavaObject(string className, params object[] args) : this() { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T GetStatic<T>(string fieldName) => default;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
