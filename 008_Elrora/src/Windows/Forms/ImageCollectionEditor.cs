/*
 * Builds each new entry of the design-time image collection editor by running the UITypeEditor
 * registered for Image and returning its result.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Design-time collection editor for an <see cref="ImageCollection"/>.
	/// </summary>
	public class ImageCollectionEditor : CollectionEditor
	{
		public ImageCollectionEditor(Type type) : base(type)
		{
		}

		protected override object CreateInstance(System.Type itemType)
		{
			UITypeEditor editor = TypeDescriptor.GetEditor(typeof(Image), typeof(UITypeEditor)) as UITypeEditor;
			// The as cast turns any non-Image result into null.
			return editor.EditValue(this.Context, null) as Image;
		}
	}
}
