using UnityEngine;

namespace ElementalistMod.Modules.Characters
{
    /// <summary>
    /// A renderer of the model, by its ChildLocator name, with the material it takes (none keeps
    /// the renderer's own).
    /// </summary>
    public class CustomRendererInfo
    {
        public string childName;
        public Material material;
    }
}
