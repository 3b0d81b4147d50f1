/*
 * WPF control subclasses that run SelviRen.LibUtil.InitControlFontR3 on construction (all but
 * NKImage) and turn Focusable off (all but NKTextBox). The check box and radio button also swallow
 * their previewed key events, and NKCheckBox carries an extra Overlay value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VELMEVIK
{
	class NKCheckBox : CheckBox
	{
		/// <summary>
		/// Registered without metadata, so Overlay is null until set.
		/// </summary>
		public static readonly DependencyProperty OverlayProperty = DependencyProperty.Register("Overlay", typeof(object), typeof(NKCheckBox));

		/// <summary>
		/// What is drawn over the box (MainWindow's settings menu puts an icon here); the
		/// KeyMapMenuItem style shows it beside Content.
		/// </summary>
		public object Overlay
		{
			get { return GetValue(OverlayProperty); }
			set { SetValue(OverlayProperty, value); }
		}

		public NKCheckBox()
		{
			SelviRen.LibUtil.InitControlFontR3(this);

			PreviewKeyDown += new KeyEventHandler(this.Contorl_PreviewKeyDownUp);
			PreviewKeyUp += new KeyEventHandler(this.Contorl_PreviewKeyDownUp);

			Focusable = false;
		}

		/// <summary>
		/// Shared by PreviewKeyDown and PreviewKeyUp. Marking the tunnelled event handled keeps it
		/// from reaching the control's own key handling, so keys cannot toggle the box.
		/// </summary>
		private void Contorl_PreviewKeyDownUp(Object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}
	}

	public class NKLabel : Label
	{
		public NKLabel()
		{
			SelviRen.LibUtil.InitControlFontR3(this);

			Focusable = false;
		}
	}

	class NKRadioButton : RadioButton
	{
		public NKRadioButton()
		{
			SelviRen.LibUtil.InitControlFontR3(this);

			PreviewKeyDown += new KeyEventHandler(this.Contorl_PreviewKeyDownUp);
			PreviewKeyUp += new KeyEventHandler(this.Contorl_PreviewKeyDownUp);

			Focusable = false;
		}

		private void Contorl_PreviewKeyDownUp(Object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}
	}

	class NKTextBlock : TextBlock
	{
		public NKTextBlock()
		{
			SelviRen.LibUtil.InitControlFontR3(this);

			Focusable = false;
		}
	}

	class NKTextBox : TextBox
	{
		/// <summary>
		/// Unlike the others, Focusable keeps its default here, since a text box needs focus to
		/// take typed input.
		/// </summary>
		public NKTextBox() 
		{
			SelviRen.LibUtil.InitControlFontR3(this);
		}
	}

	class NKImage : Image
	{
		public NKImage()
		{
			Focusable = false;
		}
	}
}
