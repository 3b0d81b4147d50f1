/*
 * Describes one key or LED on a keyboard layout: its type, name, code, virtual key, group and
 * drawing rectangles, plus per-key settings such as APC level, key lock and three user colours.
 * The parameterless constructor allocates every settings array so entries can be indexed at once.
 * The second constructor runs it first and then sets the identity and layout fields.
 */
using System;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;


namespace SelviRen
{
    public class KeytopEntry
    {
        public KeytopEntry()
        {
            Type = LibParam.KeytopEntryType.Button;
            Name = "";
            Group = 0;
            Code = 0;
            Keytop = new Rect[0];
            Frame = new Rect[0];
            LedFrame = Rect.Empty;
            Select = false;
            Press = false;
            Color = Colors.Transparent;
            // One APC level, mash-assist flag, hold-swap flag and key-code pair (normal, Fn) per
            // plane; R3 keyboards have up to four planes.
            ApcLevel = LibUtil.Alloc<LibParam.ApcLevel>(4, LibParam.ApcLevel.None);
            MashAssist = new bool[4];
            HoldSwap = new bool[4];
            Keycode = new int[4][];
            for (int i = 0; i < Keycode.Length; i++)
            {
                Keycode[i] = new int[2];
            }
            Lock = LibParam.KeytopLock.Unlock;
            // The three user colour slots start as transparent black, alpha 0.
            UserColor = LibUtil.Alloc<Color>(3, Color.FromArgb(0, 0, 0, 0));
        }

        /// <summary>
        /// Chaining to the parameterless constructor keeps the settings arrays allocated; the
        /// rectangle arrays passed in are stored by reference.
        /// </summary>
        public KeytopEntry(LibParam.KeytopEntryType type, string name, int code, Key vkCode, int group, Rect[] keytopMatrix, Rect[] frameMatrix, Rect ledFrame)
            : this()
        {
            Type = type;
            Name = name;
            Code = code;
            VKCode = vkCode;
            Group = group;
            Keytop = keytopMatrix;
            Frame = frameMatrix;
            LedFrame = ledFrame;
        }
    
        public LibParam.KeytopEntryType Type;
        public string Name;
        public int Code;
        public Key VKCode;
        public int Group;
        public Rect[] Keytop;
        public Rect[] Frame;
        public Rect LedFrame;
        public LibParam.ApcLevel[] ApcLevel;
        public bool[] MashAssist;
        public bool[] HoldSwap;
        public int[][] Keycode;
        /// <summary>
        /// KeyEffect, KeyEffectAction and KeyEffectColor are set by neither constructor and keep
        /// their type defaults.
        /// </summary>
        public R3_KeyButtonEffect KeyEffect;
        public R3_KeyButtonEffect KeyEffectAction;
        public Color KeyEffectColor;
        public LibParam.KeytopLock Lock;
        public Color[] UserColor;
        public bool Select;
        public bool Press;
        public Color Color;
    }
}
