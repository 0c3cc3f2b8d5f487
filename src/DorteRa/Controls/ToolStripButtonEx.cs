using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DorteRa.Controls
{
	/// <summary>
	/// データバインディングできるToolStripButton
	/// </summary>
	public class ToolStripButtonEx : ToolStripButton, IBindableComponent
	{
		BindingContext _bindingContext;
		ControlBindingsCollection _dataBindings;

		/// <summary>
		/// BindingContextが変わったときに発生する
		/// </summary>
		public event EventHandler BindingContextChanged;

		/// <summary>
		/// ToolStripButtonExクラスの新しいインスタンスを初期化する
		/// </summary>
		public ToolStripButtonEx()
			: base()
		{
		}

		/// <summary>
		/// データバインディング。BindingContextは設定しなければ親のToolStripのもの
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public BindingContext BindingContext
		{
			get
			{
				// An explicitly set context wins. Otherwise the owning strip's context is used,
				// and with no owner the result is null.
				if (this._bindingContext != null) return this._bindingContext;
				return this.Owner != null ? this.Owner.BindingContext : null;
			}
			set
			{
				// Setting the same context again raises nothing and rebinds nothing.
				if (this._bindingContext == value) return;
				this._bindingContext = value;
				this.OnBindingContextChanged(EventArgs.Empty);
			}
		}

		[ParenthesizePropertyName(true), RefreshProperties(RefreshProperties.All), Category("Data")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ControlBindingsCollection DataBindings
		{
			get
			{
				if (this._dataBindings == null)
					this._dataBindings = new ControlBindingsCollection(this);
				return this._dataBindings;
			}
		}

		protected virtual void OnBindingContextChanged(EventArgs e)
		{
			if (this._dataBindings != null)
			{
				// This reads through the property, so an unset context resolves to the owner's
				// current one.
				BindingContext context = this.BindingContext;
				foreach (Binding binding in this._dataBindings)
				{
					System.Windows.Forms.BindingContext.UpdateBinding(context, binding);
				}
			}
			if (this.BindingContextChanged != null)
				this.BindingContextChanged(this, e);
		}

		protected override void OnOwnerChanged(EventArgs e)
		{
			base.OnOwnerChanged(e);
			// With no explicit context, the inherited one follows the owner, so moving to another
			// strip must rebind. An explicit context is unaffected.
			if (this._bindingContext == null)
				this.OnBindingContextChanged(EventArgs.Empty);
		}
	}
}
