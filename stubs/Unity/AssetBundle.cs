// Stand-in for the Unity engine (UnityEngine.AssetBundle): reads a plain-text placeholder bundle, for the
// mod's calls; not the engine.
//
// The format. A UTF-8 text file; a line whose first non-blank character is '#' is a comment, blank lines
// are skipped; each 2 spaces of indentation nest a line under the one above it.
//   asset <Kind> <name>        top level. Kind: GameObject, Material, Sprite, Texture2D, Texture, Mesh.
//                              Textures and sprites are 1x1 white; asset names match ignoring case.
//   Under a Material:
//     shader <shader name>                 Shader.Find(name)
//     color <prop> <r> <g> <b> <a>
//     float <prop> <value>
//     texture <prop> <asset name>
//   Under a GameObject asset (a prefab: a root kept out of the scene) or an `object` line:
//     object <name>                        a child GameObject; its own lines are indented one step more
//     transform <px> <py> <pz> [<ex> <ey> <ez> [<sx> <sy> <sz>]]   local position, euler angles, scale
//     active false
//     layer <n>
//     component <TypeName>                 AddComponent by type name (full or simple, any loaded assembly)
//       <member> = <value>                 a field or property, set by reflection
//   Under any other asset (and a Material), `<member> = <value>` lines set its members too (e.g. a
//   Mesh's bounds and bindposes, or its vertices and triangles, from which the bounds are then recalculated).
// Values are parsed by the member's type: numbers, true/false, enum names, strings (the rest of the
// line), Vector2/3/4, Quaternion (as euler x y z), Color (r g b [a]), Bounds (centre x y z, size x y z) and
// Matrix4x4 (16 numbers, row by row: m00 m01 m02 m03 m10 ...) as numbers separated by spaces;
// null; a Shader by its name; a Material/Sprite/Texture/Mesh/GameObject asset by its asset name; a
// Transform, GameObject or Component inside the same prefab by its path from the prefab root
// (`Armature/hips/chest`, `.` the root) - a GameObject is looked for there first, then among the assets;
// arrays and lists: elements separated by ` ; `; a struct (or class) as `{field=value, field=value}`,
// e.g. ChildLocator.NameTransformPair `{name=SwordModel, transform=Armature/SwordModel}`.
// Animator layers: `component Animator` with `layers = Base Layer ; Gesture, Override` and, if wanted,
// `weights`, `states` and `stateSpeeds` (see Animator.cs).
// References may point at assets and objects defined further down. A malformed line throws a
// FormatException naming the file and line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        // Null when the file is missing, as in Unity.
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Console.Error.WriteLine("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            new Reader(bundle, path).Read();
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type) =>
            assets.FirstOrDefault(a => type.IsInstanceOfType(a) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));

        sealed class Line
        {
            internal int number, depth;
            internal string text;
            internal readonly List<Line> children = new List<Line>();
            internal string word => text.Split(' ')[0];
            internal string rest => text.Length > word.Length ? text.Substring(word.Length + 1).Trim() : "";
        }

        sealed class Reader
        {
            const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
            readonly AssetBundle bundle;
            readonly string path;
            // Member settings wait for every asset and object to exist.
            readonly List<Action> later = new List<Action>();

            internal Reader(AssetBundle bundle, string path)
            {
                this.bundle = bundle;
                this.path = path;
            }

            internal void Read()
            {
                var top = new Line { depth = -1 };
                var open = new Stack<Line>();
                open.Push(top);
                string[] text = File.ReadAllLines(path);
                for (int i = 0; i < text.Length; i++)
                {
                    string trimmed = text[i].Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith("#")) continue;
                    var line = new Line { number = i + 1, depth = (text[i].Length - text[i].TrimStart(' ').Length) / 2, text = trimmed };
                    while (open.Peek().depth >= line.depth) open.Pop();
                    open.Peek().children.Add(line);
                    open.Push(line);
                }
                foreach (Line line in top.children) Asset(line);
                foreach (Action set in later) set();
                foreach (Mesh mesh in bundle.assets.OfType<Mesh>())
                {
                    if (mesh.vertexCount > 0) mesh.RecalculateBounds();
                }
            }

            Exception Bad(Line line, string why) => new FormatException(path + ":" + line.number + ": " + why + ": " + line.text);

            void Asset(Line line)
            {
                string[] parts = line.text.Split(new[] { ' ' }, 3);
                if (parts.Length < 3 || parts[0] != "asset") throw Bad(line, "expected `asset <Kind> <name>`");
                string name = parts[2];
                Object asset;
                switch (parts[1])
                {
                    case "GameObject":
                        var prefab = GameObject.CreatePrefab(name);
                        Build(prefab, line.children, prefab);
                        asset = prefab;
                        break;
                    case "Material":
                        Line shader = line.children.FirstOrDefault(l => l.word == "shader");
                        var material = new Material(Shader.Find(shader?.rest ?? "Standard")) { name = name };
                        later.Add(() => MaterialLines(material, line.children));
                        asset = material;
                        break;
                    case "Texture":
                    case "Texture2D":
                        asset = White(name);
                        break;
                    case "Sprite":
                        asset = Sprite.Create(White(name), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
                        asset.name = name;
                        break;
                    case "Mesh":
                        asset = new Mesh { name = name };
                        break;
                    default:
                        throw Bad(line, "unknown kind " + parts[1]);
                }
                if (!(asset is GameObject || asset is Material)) later.Add(() => SetMembers(asset, line.children, null));
                bundle.assets.Add(asset);
            }

            static Texture2D White(string name)
            {
                var texture = new Texture2D(1, 1) { name = name };
                texture.SetPixel(0, 0, Color.white);
                return texture;
            }

            void MaterialLines(Material material, List<Line> lines)
            {
                foreach (Line line in lines)
                {
                    string[] p = line.rest.Split(new[] { ' ' }, 2);
                    switch (line.word)
                    {
                        case "shader":
                            break;
                        case "color":
                            material.SetColor(p[0], (Color)Value(p[1], typeof(Color), null, line));
                            break;
                        case "float":
                            material.SetFloat(p[0], (float)Value(p[1], typeof(float), null, line));
                            break;
                        case "texture":
                            material.SetTexture(p[0], (Texture)Value(p[1], typeof(Texture), null, line));
                            break;
                        default:
                            SetMember(material, line, null);
                            break;
                    }
                }
            }

            void Build(GameObject go, List<Line> lines, GameObject root)
            {
                foreach (Line line in lines)
                {
                    switch (line.word)
                    {
                        case "object":
                            var child = new GameObject(line.rest);
                            child.transform.SetParent(go.transform, false);
                            Build(child, line.children, root);
                            break;
                        case "transform":
                            float[] n = Numbers(line.rest, line);
                            if (n.Length != 3 && n.Length != 6 && n.Length != 9) throw Bad(line, "expected 3, 6 or 9 numbers");
                            go.transform.localPosition = new Vector3(n[0], n[1], n[2]);
                            if (n.Length > 3) go.transform.localRotation = Quaternion.Euler(n[3], n[4], n[5]);
                            if (n.Length > 6) go.transform.localScale = new Vector3(n[6], n[7], n[8]);
                            break;
                        case "active":
                            go.SetActive(bool.Parse(line.rest));
                            break;
                        case "layer":
                            go.layer = int.Parse(line.rest, CultureInfo.InvariantCulture);
                            break;
                        case "component":
                            Type type = FindType(line.rest) ?? throw Bad(line, "no component type " + line.rest);
                            Component c = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                            later.Add(() => SetMembers(c, line.children, root));
                            break;
                        default:
                            throw Bad(line, "unknown line");
                    }
                }
            }

            static Type FindType(string name)
            {
                if (types.TryGetValue(name, out Type known)) return known;
                IEnumerable<Type> all = AppDomain.CurrentDomain.GetAssemblies().SelectMany(Types).Where(typeof(Component).IsAssignableFrom).ToList();
                return types[name] = all.FirstOrDefault(t => t.FullName == name) ?? all.FirstOrDefault(t => t.Name == name);
            }

            static IEnumerable<Type> Types(Assembly assembly)
            {
                try
                {
                    return assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    return e.Types.Where(t => t != null);
                }
            }

            void SetMembers(object target, List<Line> lines, GameObject root)
            {
                foreach (Line line in lines) SetMember(target, line, root);
            }

            void SetMember(object target, Line line, GameObject root)
            {
                int eq = line.text.IndexOf('=');
                if (eq < 0) throw Bad(line, "expected `<member> = <value>`");
                Set(target, line.text.Substring(0, eq).Trim(), line.text.Substring(eq + 1).Trim(), root, line);
            }

            void Set(object target, string member, string text, GameObject root, Line line)
            {
                for (Type t = target.GetType(); t != null; t = t.BaseType)
                {
                    FieldInfo f = t.GetField(member, Members);
                    if (f != null)
                    {
                        f.SetValue(target, Value(text, f.FieldType, root, line));
                        return;
                    }
                    PropertyInfo p = t.GetProperty(member, Members);
                    if (p != null && p.CanWrite)
                    {
                        p.SetValue(target, Value(text, p.PropertyType, root, line));
                        return;
                    }
                }
                throw Bad(line, "no member " + member + " on " + target.GetType().Name);
            }

            float[] Numbers(string text, Line line)
            {
                try
                {
                    return text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                }
                catch (FormatException)
                {
                    throw Bad(line, "expected numbers");
                }
            }

            object Value(string text, Type type, GameObject root, Line line)
            {
                text = text.Trim();
                Type element = type.IsArray ? type.GetElementType()
                    : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
                if (element != null)
                {
                    var items = text.Length == 0 ? new string[0] : text.Split(new[] { " ; " }, StringSplitOptions.None);
                    Array array = Array.CreateInstance(element, items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(Value(items[i], element, root, line), i);
                    if (type.IsArray) return array;
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (object item in array) list.Add(item);
                    return list;
                }
                if (type == typeof(string)) return text;
                if (text == "null" && !type.IsValueType) return null;
                if (type.IsEnum) return Enum.Parse(type, text, true);
                if (type == typeof(bool)) return bool.Parse(text);
                if (type.IsPrimitive) return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
                if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color))
                {
                    float[] n = Numbers(text, line);
                    float At(int i) => i < n.Length ? n[i] : type == typeof(Color) && i == 3 ? 1f : 0f;
                    if (type == typeof(Vector2)) return new Vector2(At(0), At(1));
                    if (type == typeof(Vector3)) return new Vector3(At(0), At(1), At(2));
                    if (type == typeof(Vector4)) return new Vector4(At(0), At(1), At(2), At(3));
                    if (type == typeof(Quaternion)) return Quaternion.Euler(At(0), At(1), At(2));
                    return new Color(At(0), At(1), At(2), At(3));
                }
                if (type == typeof(Bounds))
                {
                    float[] n = Numbers(text, line);
                    if (n.Length != 6) throw Bad(line, "expected a Bounds as 6 numbers");
                    return new Bounds(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5]));
                }
                if (type == typeof(Matrix4x4))
                {
                    float[] n = Numbers(text, line);
                    if (n.Length != 16) throw Bad(line, "expected a Matrix4x4 as 16 numbers");
                    return new Matrix4x4(new Vector4(n[0], n[4], n[8], n[12]), new Vector4(n[1], n[5], n[9], n[13]),
                        new Vector4(n[2], n[6], n[10], n[14]), new Vector4(n[3], n[7], n[11], n[15]));
                }
                if (typeof(Object).IsAssignableFrom(type)) return Reference(text, type, root, line);
                if (text.StartsWith("{") && text.EndsWith("}"))
                {
                    object value = Activator.CreateInstance(type);
                    foreach (string pair in Regex.Split(text.Substring(1, text.Length - 2), @",\s*(?=\w+\s*=)"))
                    {
                        int eq = pair.IndexOf('=');
                        if (eq < 0) throw Bad(line, "expected field=value in " + text);
                        Set(value, pair.Substring(0, eq).Trim(), pair.Substring(eq + 1), root, line);
                    }
                    return value;
                }
                throw Bad(line, "can't read a " + type.Name + " from " + text);
            }

            object Reference(string text, Type type, GameObject root, Line line)
            {
                if (type == typeof(Shader)) return Shader.Find(text);
                if (root && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
                {
                    Transform at = text == "." ? root.transform : root.transform.Find(text);
                    if (at && type == typeof(GameObject)) return at.gameObject;
                    if (at) return at.GetComponent(type) ?? throw Bad(line, "no " + type.Name + " on " + text);
                }
                return bundle.LoadAsset(text, type) ?? throw Bad(line, "no " + type.Name + " named " + text);
            }
        }
    }
}
