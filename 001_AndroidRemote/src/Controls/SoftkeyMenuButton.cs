/*
 * A single soft-key menu entry that shows a MenuItem's caption either as a button or as a plain
 * label. When the caption has text input, it also shows an edit box, or a picture chosen through a
 * drawing activity. UpdateDisplay rebuilds the view from Item and its caption, and runs again when
 * the item repaints or the text input reports an update. Typed text flows the other way into
 * TextInputInfo, and updateProtect stops that write from posting an echo refresh. Property setters
 * move event handlers from old objects to new ones, and Dispose clears them all.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Weltezo.General.ExceptionHandling;
using Weltezo.Menus;
using Weltezo.Menus.Providers;
using Weltezo.Menus.TextInput;
using Weltezo.Screens.Droid.Layout;
using Weltezo.Titan;
using Weltezo.Titan.Controllers;
using Weltezo.Titan.Controllers.TextInput;
using Bitmap = Android.Graphics.Bitmap;

namespace AndroidRemote.Controls
{
    public class SoftkeyMenuButton : RelativeLayout
    {
        private TextView CaptionView;
        private Button button;
        private EditText textEntryBox;
        /// <summary>
        /// True only while AfterTextChanged writes typed text into the model, so an Updated event
        /// raised during that write does not post a refresh that rewrites the edit box.
        /// </summary>
        private bool updateProtect;

        private Button PictureButton;
        private Button TextButton;
        private ImageView ImageView;
        private ViewFlipper ViewSwitcher;

        static SoftkeyMenuButton()
        {	

        }

        private MenuItem item;
        private BaseTextInputInformation textInput;

        public SoftkeyMenuButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public SoftkeyMenuButton(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            Initialize();
        }

        /// <summary>
        /// The setter moves the Click handler to the new button, so only the current button selects
        /// the item.
        /// </summary>
        public Button ButtonView
        {
            get
            {
                return this.button;
            }
            set
            {
                if (this.button != value)
                {
                    if (this.button != null)
                    {
                        this.button.Click -= button_Click;
                    }

                    this.button = value;

                    if (this.button != null)
                    {
                        this.button.Click += button_Click;
                    }
                }
            }
        }

        void button_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.Item != null)
                {
                    // Selects the item with an empty argument. Errors are logged as critical
                    // instead of propagating.
                    this.Item.SelectItem(String.Empty);
                }
            }
            catch (System.Exception xcp)
            {
                ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Critical);
            }
        }

        public EditText TextEntryBox
        {
            get
            {
                return this.textEntryBox;
            }
            set
            {
                if (this.textEntryBox != value)
                {
                    if (this.textEntryBox != null)
                    {
                        this.textEntryBox.AfterTextChanged -= textEntryBox_AfterTextChanged;
                    }

                    this.textEntryBox = value;

                    if (this.textEntryBox != null)
                    {
                        this.textEntryBox.AfterTextChanged += textEntryBox_AfterTextChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the edited text into the caption's TextInputInfo only when text input is enabled.
        /// The finally block clears updateProtect even if the write throws.
        /// </summary>
        void textEntryBox_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            try
            {
                this.updateProtect = true;

                if ((this.Item != null) && (this.Item.Caption != null) && (this.Item.Caption.TextInputEnabled))
                {
                    this.Item.Caption.TextInputInfo.Text = e.Editable.ToString();
                }
            }
            finally
            {
                this.updateProtect = false;
            }
        }

        /// <summary>
        /// Assigns TextEntryBox and ButtonView through their setters so their handlers get
        /// attached. The other views are hooked directly below.
        /// </summary>
        private void Initialize()
        {
            Inflate(Context, Resource.Layout.softkeymenubutton, this);

            this.CaptionView = FindViewById<TextView>(Resource.Id.softkeyCaption);
            this.TextEntryBox = FindViewById<EditText>(Resource.Id.textEntryBox);
            this.ButtonView = FindViewById<Button>(Resource.Id.softkeyButton);
            this.PictureButton = FindViewById<Button>(Resource.Id.PictureButton);
            this.TextButton = FindViewById<Button>(Resource.Id.TextButton);
            this.ImageView = FindViewById<ImageView>(Resource.Id.imageView);
            this.ViewSwitcher = FindViewById<ViewFlipper>(Resource.Id.viewFlipper);

            this.ViewSwitcher.SetMeasureAllChildren(false);

            this.TextEntryBox.SetSelectAllOnFocus(true);
            this.TextEntryBox.KeyPress += TextEntryBox_KeyPress;
            this.PictureButton.Click += PictureButton_Click;
			this.TextButton.Click += TextButton_Click;
            this.ImageView.Clickable = true;
            this.ImageView.Click += ImageView_Click;
        }

        void TextEntryBox_KeyPress(object sender, View.KeyEventArgs e)
        {
            // Leaves the key unhandled so Enter still reaches the edit box; this handler only
            // hides the soft keyboard as well.
            e.Handled = false;

            if (e.KeyCode == Keycode.Enter)
            {
                InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);

                if (imm != null)
                {
                    imm.HideSoftInputFromWindow(this.TextEntryBox.WindowToken, HideSoftInputFlags.None);
                }
            }
        }

        /// <summary>
        /// Switches back to text mode by clearing the picture value. The cast throws unless
        /// TextInput is picture text input, and any exception is logged.
        /// </summary>
        void TextButton_Click(object sender, EventArgs e)
        {
            try
            {				
                ((Weltezo.Titan.Controllers.TextInput.PictureTextInputInformation)this.TextInput).PictureClient.Value = null;

                this.UpdateDisplay();

            }
            catch (System.Exception xcp)
            {
                ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Critical);
            }
        }

        void PictureButton_Click(object sender, EventArgs e)
        {
            try
            {
                this.StartDrawing();
            }
            catch (System.Exception xcp)
            {
                ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Critical);
            }
        }

        void ImageView_Click(object sender, EventArgs e)
        {
            try
            {
                this.StartDrawing();
            }
            catch (System.Exception xcp)
            {
                ExceptionManager.LogException(xcp, System.Diagnostics.TraceEventType.Critical);
            }
        }

        /// <summary>
        /// Opens the sketch activity with request code 0. The host activity receives the result,
        /// not this view. Context must be an Activity or the cast throws.
        /// </summary>
        private void StartDrawing()
        {
            Intent newIntent = new Intent();
            newIntent.SetClass(this.Context, typeof(QuickSketchActivity));
            newIntent.AddFlags (ActivityFlags.SingleTop);
            ((Activity)this.Context).StartActivityForResult(newIntent, 0);	
        }

        /// <summary>
        /// Changing the item moves the repaint handler to the new item and redraws at once.
        /// Assigning the same item does nothing.
        /// </summary>
        public MenuItem Item
        {
            get
            {
                return this.item;
            }
            set
            {
                if (this.item != value)
                {
                    if (this.item != null)
                    {
                        this.item.ItemRePaint -= item_ItemRePaint;
                    }

                    this.item = value;

                    if (this.item != null)
                    {
                        this.item.ItemRePaint += item_ItemRePaint;
                    }

                    this.UpdateDisplay();
                }
            }

        }

        void item_ItemRePaint(object sender, EventArgs e)
        {
            // Posted so the redraw runs on the view's UI thread.
            this.Post(() => { this.UpdateDisplay(); });
        }

        private void UpdateDisplay()
        {
            if (this.Item != null)
            {
                // Chooses button or label. The wrapping styles use the soft-key background,
                // ButtonOnly uses the plain button background, and the no-button styles show only
                // the caption. Any other style leaves visibility as it was.
                switch (this.Item.DisplayStyle)
                {
                    case DisplayStyles.All:
                    case DisplayStyles.AllNoWrap:
                    case DisplayStyles.Wrap:
                        {
                            this.ButtonView.Visibility = ViewStates.Visible;
                            this.ButtonView.SetBackgroundResource(Resource.Drawable.softkeyButtonBack);
                            this.CaptionView.Visibility = ViewStates.Gone;
                            break;
                        }

                    case DisplayStyles.ButtonOnly:
                        {
                            this.ButtonView.Visibility = ViewStates.Visible;
                            this.ButtonView.SetBackgroundResource(Resource.Drawable.ButtonBack);
                            this.CaptionView.Visibility = ViewStates.Gone;
                            break;
                        }

                    // at this stage, but both of these straight through as if it has no button
                    case DisplayStyles.NoButton:
                    case DisplayStyles.NoButtonNoWrap:
                        {
                            this.ButtonView.Visibility = ViewStates.Gone;
                            this.CaptionView.Visibility = ViewStates.Visible;
                            break;
                        }

                    default:
                        {
                            break;
                        }
                }
            }

            // The button and the label always carry the same text, which is empty when there is no
            // item or no caption.
            var captionText = this.Item == null || this.Item.Caption == null ? string.Empty : 
                this.Item.Caption.CaptionText;

            this.CaptionView.Text = captionText;
            this.ButtonView.Text = captionText;

            // Without a caption, the text input is detached and returns early, so the flipper and
            // mode buttons keep their previous visibility.
            if (this.Item == null || this.Item.Caption == null)
            {
                this.TextInput = null;
                return;
            }

            // Reattaching on every redraw keeps the Updated subscription on whichever
            // TextInputInfo the caption currently holds.
            this.TextInput = this.Item.Caption.TextInputInfo;

            if (this.Item.Caption.TextInputEnabled)
            {
				
                this.ViewSwitcher.Visibility = ViewStates.Visible;

				// Only the "PictureText" input type offers the text/picture toggle. Any other type
				// shows just child 0 with both mode buttons hidden.
				if (item.Caption.TextInputType == "PictureText") 
				{
					var picIn = this.item.Caption.TextInputInfo as Weltezo.Titan.Controllers.TextInput.PictureTextInputInformation;
					if (picIn.PictureMode) 
					{
						// Child 1 holds the picture view and child 0 the edit box. Selected marks
						// the active mode button.
						this.ViewSwitcher.DisplayedChild = 1;
						this.TextButton.Selected = false;
						this.PictureButton.Selected = true;

						// Only an integer picture value is shown, used as an icon id. If the icon
						// controller returns no image, the ImageView keeps whatever it showed
						// before.
						if (picIn.PictureClient.Value is int) 
						{
							var icon = (int)picIn.PictureClient.Value;
							var androidIconInfo = this.IconController.GetIconInfo(icon, GetInfoOptions.ForceAsyncUpdate) as AndroidIconStateInfo;
							if (androidIconInfo != null && androidIconInfo.IconImage != null) 
							{
								this.ImageView.SetImageDrawable (androidIconInfo.IconImage);
							}
						}

					} else {
						this.ViewSwitcher.DisplayedChild = 0;
						this.TextButton.Selected = true;
						this.PictureButton.Selected = false;
					}
						
					this.TextButton.Visibility = ViewStates.Visible;
					this.PictureButton.Visibility = ViewStates.Visible;
                }
                else 
				{
					this.ViewSwitcher.DisplayedChild = 0;
					this.TextButton.Visibility = ViewStates.Gone;
					this.PictureButton.Visibility = ViewStates.Gone;
				}

				// Runs for both input types. The selection spans CursorPos to CursorPos plus
				// SelectionLength; for example, 2 and 3 selects positions 2 to 5. Setting Text
				// raises AfterTextChanged, which writes the same text back into TextInputInfo.
				this.TextEntryBox.Text = item.Caption.TextInputInfo.Text;
				this.TextEntryBox.SetSelection (item.Caption.TextInputInfo.CursorPos, item.Caption.TextInputInfo.CursorPos + item.Caption.TextInputInfo.SelectionLength);

            }
            else
            {
                // With input disabled, the whole flipper and both mode buttons are hidden.
                this.ViewSwitcher.Visibility = ViewStates.Gone;
				this.TextButton.Visibility = ViewStates.Gone;
                this.PictureButton.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Moves the Updated handler from one text-input object to the next. UpdateDisplay assigns
        /// this on each redraw.
        /// </summary>
        public BaseTextInputInformation TextInput
        {
            get
            {
                return this.textInput;
            }
            set
            {
                if (this.textInput != value)
                {
                    if (this.textInput != null)
                    {
                        this.textInput.Updated -= textInput_Updated;
                    }

                    this.textInput = value;

                    if (this.textInput != null)
                    {
                        this.textInput.Updated += textInput_Updated;
                    }
                }
            }
        }

        void textInput_Updated(object sender, EventArgs e)
        {
            // Ignored while this view's own write is in progress; otherwise the refresh is posted
            // to the UI thread.
            if (!this.updateProtect)
            {
                this.Post(() => { this.UpdateDisplay(); });
            }
        }

        /// <summary>
        /// Setting each property to null runs its setter, so the handlers on the item, button, edit
        /// box and text input are all removed before disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Item = null;
            this.ButtonView = null;
            this.TextEntryBox = null;
            this.TextInput = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Used only to look up picture icons. SoftkeyMenuView sets it when it creates the button.
        /// </summary>
        public IconController IconController { get; set; }
    }
}
