/*
 * Base MonoBehaviour for generator components that holds a serialized settings object and helpers
 * for named child nodes and component copies. CreatOrGetGameNode finds or makes a holder child,
 * and DieSonless empties it. ExtractAllComponent chains both with CopyComponentToNew to clone each
 * matching component under a transform into that holder. CopyComponentToAnother copies public
 * member values between two existing components by reflection.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;
using DranoBex.Runtime.Type;

namespace DranoBex.Runtime.Generation
{
    public class BaseGenerate<T> : WeaklyMonoBase where T : WeaklyObject
    {
        /// <summary>
        /// Unity serializes this private field because of the attribute, so the settings of type T
        /// can be set in the Inspector.
        /// </summary>
        [SerializeField] T GenerationCompute;


        /// <summary>
        /// Reflection uses the type argument COMPONENT, not the runtime type, so only members
        /// visible on COMPONENT are copied: first public non-static fields, then every property
        /// with a setter. If either side is null, it logs a warning and returns null.
        /// </summary>
        public static COMPONENT CopyComponentToAnother<COMPONENT>(COMPONENT source, COMPONENT copied) where COMPONENT : Component
        {
            if (source == null || copied == null)
            {
                Debug.LogWarning("Source or target component is null. Cannot copy parameters.");
                return default;
            }

            System.Type type = typeof(COMPONENT);

            FieldInfo[] fields = type.GetFields();
            PropertyInfo[] properties = type.GetProperties();

            // 复制所有字段的值
            foreach (var field in fields)
            {
                if (!field.IsStatic)
                {
                    field.SetValue(copied, field.GetValue(source));
                }
            }

            // 复制所有可写属性的值
            foreach (var prop in properties)
            {
                if (prop.CanWrite)
                {
                    prop.SetValue(copied, prop.GetValue(source, null), null);
                }
            }
            return copied;
        }

        /// <summary>
        /// Instantiates a full copy of source, then destroys every root component except Transform
        /// and those whose exact type is COMPONENT, so subclasses of COMPONENT are removed too.
        /// Children of the copy are left untouched.
        /// </summary>
        public static COMPONENT CopyComponentToNew<COMPONENT>(GameObject source, out GameObject copied) where COMPONENT : Component
        {
            copied = GameObject.Instantiate(source);

            foreach (var component in copied.GetComponents<Component>())
            {
                if (component.GetType() != typeof(COMPONENT) && !(component is Transform))
                {
                    UnityEngine.GameObject.Destroy(component);
                }
            }
            return copied.GetComponent<COMPONENT>();
        }
        protected GameObject CreatOrGetGameNode(string name, Transform parent = null)
        {
            Transform parentTarget = parent == null ? transform : parent;
            // Only the first child whose name matches exactly is reused, so repeated calls with
            // the same name yield one node.
            GameObject target = parentTarget.GetChildren().Where(a => a.name == name).Select(a => a.gameObject).FirstOrDefault();
            if (target != null) return target;

            target = new GameObject(name);
            target.transform.parent = parentTarget;
            return target;
        }
        protected void DieSonless(Transform transform)
        {
            // Children are copied into a list first so the loop does not walk the hierarchy it is
            // clearing; each is detached at once, as Destroy takes effect only at the frame's end.
            foreach (Transform item in transform.GetChildren().ToList())
            {
                item.parent = null;
                GameObject.Destroy(item.gameObject);
            }
        }

        protected void DieSonless(GameObject target)
        {
            DieSonless(target.transform);
        }

        /// <summary>
        /// The holder is emptied first, so a second call rebuilds the copies rather than adding to
        /// them. Each match also gets an empty node named component.0, component.1 and so on, and
        /// its clone is placed directly under the holder.
        /// </summary>
        protected void ExtractAllComponent<COMPONENT>(Transform transform, string name, int MaxStackDepth = 20) where COMPONENT : Component
        {
            var parentTarget = CreatOrGetGameNode(name, transform);
            DieSonless(parentTarget);
            int i = 0;
            // Components under the holder are skipped, so the clones added during the walk are not
            // extracted again.
            foreach (var item in transform.GetComponentsInRecursionChildren<COMPONENT>(MaxStackDepth).Where(a => !a.transform.IsChildOf(parentTarget.transform)))
            {
                CreatOrGetGameNode($"component.{i++}", parentTarget.transform);
                CopyComponentToNew<COMPONENT>(item.gameObject, out var clone);
                clone.transform.parent = parentTarget.transform;
            }
        }
    }
}
