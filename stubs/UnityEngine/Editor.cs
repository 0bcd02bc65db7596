// Stand-in for the Unity engine (not Unity's code): UnityEditor's SerializedObject, through which a
// scene sets a [SerializeField] reference that its component offers no method for.
using System.Reflection;

namespace UnityEditor
{
    public sealed class SerializedObject
    {
        private readonly UnityEngine.Object target;

        public SerializedObject(UnityEngine.Object target)
        {
            this.target = target;
        }

        public SerializedProperty FindProperty(string propertyPath)
        {
            FieldInfo field = target.GetType().GetField(propertyPath, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return field == null ? null : new SerializedProperty(target, field);
        }

        /// <summary>Values are written when set; nothing is left to apply.</summary>
        public bool ApplyModifiedProperties() => true;
    }

    public sealed class SerializedProperty
    {
        private readonly UnityEngine.Object target;
        private readonly FieldInfo fieldInfo;

        internal SerializedProperty(UnityEngine.Object target, FieldInfo field)
        {
            this.target = target;
            fieldInfo = field;
        }

        public UnityEngine.Object objectReferenceValue
        {
            get => (UnityEngine.Object)fieldInfo.GetValue(target);
            set => fieldInfo.SetValue(target, value);
        }
    }
}
