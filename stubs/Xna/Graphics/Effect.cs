// Stands in for XNA 3.1's Effect and its parameters, techniques and passes. Nothing is drawn: Begin/End and
// CommitChanges do nothing, but Parameters[name], Techniques[name] / [i] and Passes[i] create their entry on
// first use and never return null, a parameter keeps the value set (its class and type follow that value),
// and Clone copies the lot.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        private readonly EffectParameterCollection parameters = new EffectParameterCollection();
        private readonly EffectTechniqueCollection techniques = new EffectTechniqueCollection();
        private EffectTechnique currentTechnique;

        internal Effect(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        public EffectParameterCollection Parameters
        {
            get { return parameters; }
        }

        public EffectTechniqueCollection Techniques
        {
            get { return techniques; }
        }

        // Starts as the first technique, as in XNA.
        public EffectTechnique CurrentTechnique
        {
            get
            {
                // With no techniques yet, this creates "Technique0" with one pass and makes it
                // current, so a new Effect always has a current technique.
                if (currentTechnique == null)
                    currentTechnique = techniques[0];
                return currentTechnique;
            }
            set { currentTechnique = value; }
        }

        public void Begin()
        {
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
        }

        public Effect Clone(GraphicsDevice device)
        {
            Effect clone = new Effect(device);
            parameters.CopyTo(clone.parameters);
            techniques.CopyTo(clone.techniques);
            if (currentTechnique != null)
            {
                int index = techniques.IndexOf(currentTechnique);
                clone.currentTechnique = index >= 0 ? clone.techniques[index] : null;
            }
            return clone;
        }
    }

    public sealed class EffectParameter
    {
        private readonly string name;
        private object value;
        private EffectParameterClass parameterClass = EffectParameterClass.Object;
        private EffectParameterType parameterType = EffectParameterType.Void;
        private int columnCount;
        private EffectParameterCollection elements = new EffectParameterCollection();

        internal EffectParameter(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public EffectParameterClass ParameterClass
        {
            get { return parameterClass; }
        }

        public EffectParameterType ParameterType
        {
            get { return parameterType; }
        }

        public int ColumnCount
        {
            get { return columnCount; }
        }

        // One entry per array element (empty for a single value).
        public EffectParameterCollection Elements
        {
            get { return elements; }
        }

        public void SetValue(float value)
        {
            Store(value, EffectParameterClass.Scalar, EffectParameterType.Single, 1, 0);
        }

        public void SetValue(float[] value)
        {
            Store(CopyArray(value), EffectParameterClass.Scalar, EffectParameterType.Single, 1, value.Length);
        }

        public void SetValue(int value)
        {
            Store(value, EffectParameterClass.Scalar, EffectParameterType.Int32, 1, 0);
        }

        public void SetValue(Vector2 value)
        {
            Store(value, EffectParameterClass.Vector, EffectParameterType.Single, 2, 0);
        }

        public void SetValue(Vector3 value)
        {
            Store(value, EffectParameterClass.Vector, EffectParameterType.Single, 3, 0);
        }

        public void SetValue(Vector4 value)
        {
            Store(value, EffectParameterClass.Vector, EffectParameterType.Single, 4, 0);
        }

        public void SetValue(Vector4[] value)
        {
            Store(CopyArray(value), EffectParameterClass.Vector, EffectParameterType.Single, 4, value.Length);
        }

        public void SetValue(Matrix value)
        {
            Store(value, EffectParameterClass.Matrix, EffectParameterType.Single, 4, 0);
        }

        public void SetValue(Matrix[] value)
        {
            Store(CopyArray(value), EffectParameterClass.Matrix, EffectParameterType.Single, 4, value.Length);
        }

        public void SetValue(Texture value)
        {
            Store(value, EffectParameterClass.Object, EffectParameterType.Texture, 0, 0);
        }

        public float GetValueSingle()
        {
            // An int comes back as a float and a float array gives its first element, else 0. XNA
            // throws instead when the parameter's type does not match.
            if (value is float)
                return (float)value;
            if (value is int)
                return (int)value;
            float[] array = value as float[];
            return array != null && array.Length > 0 ? array[0] : 0f;
        }

        public float[] GetValueSingleArray(int count)
        {
            // A stored {1, 2} with count 4 gives {1, 2, 0, 0}; a stored scalar 3 with count 2
            // gives {3, 0}.
            float[] result = new float[count];
            float[] array = value as float[];
            if (array != null)
                Array.Copy(array, result, Math.Min(count, array.Length));
            else if (count > 0)
                result[0] = GetValueSingle();
            return result;
        }

        public Vector2 GetValueVector2()
        {
            // Any other stored value gives a zero default here and in the getters below, where XNA
            // throws.
            return value is Vector2 ? (Vector2)value : new Vector2();
        }

        public Vector3 GetValueVector3()
        {
            return value is Vector3 ? (Vector3)value : new Vector3();
        }

        public Vector4 GetValueVector4()
        {
            return value is Vector4 ? (Vector4)value : new Vector4();
        }

        public Matrix GetValueMatrix()
        {
            return value is Matrix ? (Matrix)value : new Matrix();
        }

        internal EffectParameter Copy()
        {
            EffectParameter copy = new EffectParameter(name);
            Array array = value as Array;
            copy.value = array != null ? array.Clone() : value;
            copy.parameterClass = parameterClass;
            copy.parameterType = parameterType;
            copy.columnCount = columnCount;
            copy.elements = elements;
            return copy;
        }

        // Arrays are copied, reusing the stored one when the length matches, so a caller's later changes
        // to its array do not reach the stored value.
        private T[] CopyArray<T>(T[] source)
        {
            T[] target = value as T[];
            if (target == null || target.Length != source.Length)
                target = new T[source.Length];
            Array.Copy(source, target, source.Length);
            return target;
        }

        /// <summary>
        /// A later SetValue of another kind retypes the parameter. For example, SetValue(new
        /// Matrix[3]) after SetValue(1f) leaves Matrix/Single with 4 columns and three unnamed
        /// Elements. In XNA the class and type are fixed by the compiled effect.
        /// </summary>
        private void Store(object newValue, EffectParameterClass newClass, EffectParameterType newType, int columns, int elementCount)
        {
            value = newValue;
            parameterClass = newClass;
            parameterType = newType;
            columnCount = columns;
            if (elements.Count != elementCount)
                elements = new EffectParameterCollection(elementCount);
        }
    }

    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly List<EffectParameter> list = new List<EffectParameter>();
        private readonly Dictionary<string, EffectParameter> byName = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        // Unnamed entries, one per element of an array parameter.
        internal EffectParameterCollection(int count)
        {
            for (int i = 0; i < count; i++)
                list.Add(new EffectParameter(string.Empty));
        }

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        public EffectParameter this[string name]
        {
            get
            {
                lock (list)
                {
                    EffectParameter parameter;
                    // XNA answers null for a name the effect does not declare. Here the name is
                    // added with no value, class Object and type Void.
                    if (!byName.TryGetValue(name, out parameter))
                    {
                        parameter = new EffectParameter(name);
                        byName.Add(name, parameter);
                        list.Add(parameter);
                    }
                    return parameter;
                }
            }
        }

        public IEnumerator<EffectParameter> GetEnumerator()
        {
            lock (list)
                return ((IEnumerable<EffectParameter>)list.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void CopyTo(EffectParameterCollection target)
        {
            lock (list)
            {
                foreach (EffectParameter parameter in list)
                {
                    EffectParameter copy = parameter.Copy();
                    target.list.Add(copy);
                    target.byName[copy.Name] = copy;
                }
            }
        }
    }

    public sealed class EffectTechnique
    {
        private readonly string name;
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public EffectPassCollection Passes
        {
            get { return passes; }
        }
    }

    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly List<EffectTechnique> list = new List<EffectTechnique>();
        private readonly Dictionary<string, EffectTechnique> byName = new Dictionary<string, EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        // Asking past the end adds techniques named "Technique<index>" up to that index.
        public EffectTechnique this[int index]
        {
            get
            {
                lock (list)
                {
                    // Each added technique gets one pass. For example, [2] on an empty collection
                    // adds Technique0, Technique1 and Technique2; XNA never adds techniques.
                    while (list.Count <= index)
                        Add("Technique" + list.Count, 1);
                    return list[index];
                }
            }
        }

        public EffectTechnique this[string name]
        {
            get
            {
                lock (list)
                {
                    EffectTechnique technique;
                    if (!byName.TryGetValue(name, out technique))
                        technique = Add(name, 1);
                    return technique;
                }
            }
        }

        public IEnumerator<EffectTechnique> GetEnumerator()
        {
            lock (list)
                return ((IEnumerable<EffectTechnique>)list.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal int IndexOf(EffectTechnique technique)
        {
            lock (list)
                return list.IndexOf(technique);
        }

        internal void CopyTo(EffectTechniqueCollection target)
        {
            lock (list)
            {
                foreach (EffectTechnique technique in list)
                    target.Add(technique.Name, technique.Passes.Count);
            }
        }

        private EffectTechnique Add(string name, int passCount)
        {
            EffectTechnique technique = new EffectTechnique(name);
            technique.Passes.Grow(passCount);
            list.Add(technique);
            // A repeated name keeps mapping to its first technique. After this["Technique1"],
            // this[1] appends a second "Technique1" that lookup by name never returns.
            if (!byName.ContainsKey(name))
                byName.Add(name, technique);
            return technique;
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly List<EffectPass> list = new List<EffectPass>();

        internal EffectPassCollection()
        {
        }

        public int Count
        {
            get { lock (list) return list.Count; }
        }

        // Asking past the end adds passes up to that index.
        public EffectPass this[int index]
        {
            get
            {
                lock (list)
                {
                    // XNA's pass collection never grows on access; here [3] on a one-pass
                    // technique adds three passes.
                    Grow(index + 1);
                    return list[index];
                }
            }
        }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            lock (list)
                return ((IEnumerable<EffectPass>)list.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void Grow(int count)
        {
            lock (list)
            {
                while (list.Count < count)
                    list.Add(new EffectPass());
            }
        }
    }
}
