using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ContentBuilder
{
    /// <summary>
    /// Turns a GLSL pixel shader into MonoGame's OpenGL effect format (MGFX version 10, profile 0):
    /// one technique with one pass and no vertex shader, so SpriteBatch's own vertex shader feeds
    /// it (varyings vFrontColor and vTexCoord0). Each "uniform float NAME;" or "uniform vec2
    /// NAME;" line becomes an effect parameter held in its own register of the constant buffer
    /// ps_uniforms_vec4; "uniform sampler2D NAME;" is sampler 0, bound to the parameter
    /// "Texture", which SpriteBatch fills with the texture it draws.
    /// </summary>
    internal static class Mgfx
    {
        private const int Signature = 0x5846474D;

        public static byte[] FromGlsl(string source)
        {
            List<(string Name, int Columns)> parameters = new List<(string, int)>();
            string sampler = null;
            StringBuilder defines = new StringBuilder();
            string body = Regex.Replace(source, @"^uniform\s+(float|vec2|sampler2D)\s+(\w+)\s*;[^\n]*\n", m =>
            {
                string name = m.Groups[2].Value;
                if (m.Groups[1].Value == "sampler2D")
                {
                    sampler = name;
                    return m.Value;
                }
                int columns = m.Groups[1].Value == "float" ? 1 : 2;
                defines.Append("#define " + name + " ps_uniforms_vec4[" + parameters.Count + "]." + (columns == 1 ? "x" : "xy") + "\n");
                parameters.Add((name, columns));
                return "";
            }, RegexOptions.Multiline);
            if (sampler == null)
            {
                throw new InvalidDataException("the shader declares no sampler2D");
            }
            string glsl = "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n"
                + (parameters.Count > 0 ? "uniform vec4 ps_uniforms_vec4[" + parameters.Count + "];\n" : "")
                + defines + body;
            byte[] code = Encoding.ASCII.GetBytes(glsl);
            int textureParameter = parameters.Count;

            MemoryStream stream = new MemoryStream();
            using (BinaryWriter w = new BinaryWriter(stream))
            {
                w.Write(Signature);
                w.Write((byte)10);
                w.Write((byte)0);
                w.Write(Hash(code));

                // Constant buffers.
                w.Write(parameters.Count > 0 ? 1 : 0);
                if (parameters.Count > 0)
                {
                    w.Write("ps_uniforms_vec4");
                    w.Write((short)(16 * parameters.Count));
                    w.Write(parameters.Count);
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        w.Write(i);
                        w.Write((ushort)(16 * i));
                    }
                }

                // One pixel shader: its code, sampler 0, the constant buffer, no attributes.
                w.Write(1);
                w.Write(false);
                w.Write(code.Length);
                w.Write(code);
                w.Write((byte)1);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write((byte)0);
                w.Write(false);
                w.Write(sampler);
                w.Write((byte)textureParameter);
                w.Write((byte)(parameters.Count > 0 ? 1 : 0));
                if (parameters.Count > 0)
                {
                    w.Write((byte)0);
                }
                w.Write((byte)0);

                // Parameters: class (Scalar 0, Vector 1, Object 3), type (Single 3, Texture2D 7).
                w.Write(parameters.Count + 1);
                foreach ((string name, int columns) in parameters)
                {
                    WriteParameter(w, (byte)(columns == 1 ? 0 : 1), 3, name, 1, columns);
                    for (int i = 0; i < columns; i++)
                    {
                        w.Write(0f);
                    }
                }
                WriteParameter(w, 3, 7, "Texture", 0, 0);

                // One technique with one pass: no vertex shader, pixel shader 0, no render states.
                w.Write(1);
                w.Write("Technique1");
                w.Write(0);
                w.Write(1);
                w.Write("Pass1");
                w.Write(0);
                w.Write(-1);
                w.Write(0);
                w.Write(false);
                w.Write(false);
                w.Write(false);

                w.Write(Signature);
            }
            return stream.ToArray();
        }

        private static void WriteParameter(BinaryWriter w, byte parameterClass, byte type, string name, int rows, int columns)
        {
            w.Write(parameterClass);
            w.Write(type);
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write((byte)rows);
            w.Write((byte)columns);
            w.Write(0);
            w.Write(0);
        }

        /// <summary>The effect key: MonoGame caches effects by it, so it must differ per shader.</summary>
        private static int Hash(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data)
            {
                hash = (hash ^ b) * 16777619;
            }
            return (int)hash;
        }
    }
}
