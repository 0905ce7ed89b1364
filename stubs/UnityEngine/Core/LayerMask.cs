// Stand-in for Unity's LayerMask. The layer names are the project's settings: Unity's built-in
// layers, then the names listed in ProjectSettings/Layers.txt ("index name" a line) beside the program.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {

    public struct LayerMask {
        static string[] s_names;

        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

        static string[] Names {
            get {
                if (s_names != null) return s_names;
                string[] names = new string[32];
                names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
                string file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
                if (File.Exists(file)) {
                    foreach (string line in File.ReadAllLines(file)) {
                        string l = line.Trim();
                        int sp = l.IndexOf(' ');
                        if (l.Length == 0 || l.StartsWith("#") || sp < 0) continue;
                        names[int.Parse(l.Substring(0, sp))] = l.Substring(sp + 1).Trim();
                    }
                }
                s_names = names;
                return names;
            }
        }

        public static int NameToLayer(string layerName) { return Array.IndexOf(Names, layerName); }

        public static string LayerToName(int layer) {
            return layer < 0 || layer > 31 ? "" : Names[layer] ?? "";
        }

        public static int GetMask(params string[] layerNames) {
            int mask = 0;
            foreach (string n in layerNames) {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }
}
