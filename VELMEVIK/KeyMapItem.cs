/*
 * Holds one key map entry: its type, usage code, JP and US names and keys, and draw and used
 * flags.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SelviRen;

namespace VELMEVIK
{
	internal class KeyMapItem
	{
		public KeyMap.Type type;
		public ushort usage;
		public string nameJP;
		public string nameUS;
		public bool drawTop;
		public Key keyCodeJP;	// 入力されたキー
		public Key keyCodeUS;	// 入力されたキー
		public bool used;
	}
}
