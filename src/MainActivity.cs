using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Content.PM;
using Android.Graphics;
using Android.Webkit;
using System;
using System.ComponentModel;
using System.Threading;
using Android.Text;
using Android.Text.Method;
using Android.Database;
using Android.Provider;
using Android.Net;
using Android.Media;
using RPNCalculator;

namespace RPNCalculatorAndroid
{
	[Activity(Label = "Pelsavan RPN Calculator FREE", MainLauncher = true, Icon = "@drawable/iconfree", ScreenOrientation = ScreenOrientation.Portrait, Immersive = true)]
	public class MainActivity : Activity
	{
		private BackgroundWorker initializer = new BackgroundWorker();
		private EverythingView everything;
		
		protected override void OnCreate(Bundle bundle)
		{
			RequestWindowFeature(Android.Views.WindowFeatures.NoTitle);
			base.OnCreate(bundle);
			
			InvokeHelper.Initialize();

			var visibility = (int)Window.DecorView.SystemUiVisibility;
			visibility |= (int)Android.Views.SystemUiFlags.HideNavigation;
			visibility |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
			visibility |= (int)Android.Views.SystemUiFlags.Fullscreen;
			Window.DecorView.SystemUiVisibility = (StatusBarVisibility)visibility;
			
			Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics();
			WindowManager.DefaultDisplay.GetMetrics(metrics);
			BoxGraphics.SetDensity(metrics.Density);
			
			BoxFont.Roboto = Typeface.CreateFromAsset(Assets, "fonts/Roboto-Regular.ttf");
			BoxFont.RobotoItalics = Typeface.CreateFromAsset(Assets, "fonts/Roboto-Italic.ttf");
			BoxFont.RobotoLight = Typeface.CreateFromAsset(Assets, "fonts/RobotoCondensed-Light.ttf");

			// Used to display a progress dialog while initializing.
			this.initializer.DoWork += new DoWorkEventHandler(ViewInitializeBegin);
			this.initializer.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ViewInitializeDone);

			// Create the drawing surface.
			everything = new EverythingView(this);

			SetContentView(everything);
		}
		
		protected override void OnNewIntent(Intent intent)
		{
			// We are always going to be the package receiver
			// of the files we are trying to open, so we get the
			// importing data from this event.
			base.OnNewIntent(intent);
			
			if (intent.Action != Android.Content.Intent.ActionView &&
				intent.Action != Android.Content.Intent.ActionOpenDocument)
				return;
				
			// Check if the intent has already been served
			// allowing state changes and system crashes to work
			// without the attempted recall locking up the
			// system on repeated external loads.
			if (intent.GetBooleanExtra("alreadyConsumed", false))
				return;

			// Make sure the threads have not gone out of control
			if (initializer.IsBusy)
			{
				StackBox.Beep();
				return;
			}
				
			// Perform actual processing, open the document
			// from the given URI.
			everything.ExternalDocument = true;
			var path = intent?.Data;
		
			intent.PutExtra("alreadyConsumed", true);

			everything.Loaded = false;
			everything.ShowWaitCursor(this);
			
			initializer.RunWorkerAsync(path);
		}
		
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data) 
		{			
			// User selected a file.
			if (resultCode != Result.Ok)
				return;

			// Create another intent that was raised by the file
			// and import it into our document with the
			// OnNewIntent handler.
			data.SetAction(Android.Content.Intent.ActionOpenDocument);
			OnNewIntent(data);
		}
		
		protected override void OnResume()
		{
			base.OnResume();
			
			var visibility = (int)Window.DecorView.SystemUiVisibility;
			visibility |= (int)Android.Views.SystemUiFlags.HideNavigation;
			visibility |= (int)Android.Views.SystemUiFlags.ImmersiveSticky;
			visibility |= (int)Android.Views.SystemUiFlags.Fullscreen;
			Window.DecorView.SystemUiVisibility = (StatusBarVisibility)visibility;

			// Make sure the threads are not going mad.
			if (initializer.IsBusy)
				return;
			
			if (!everything.Initialized || !everything.Loaded)
			{
				everything.ShowWaitCursor(this);
				Android.Net.Uri path = Intent?.Data;
				
				if (Intent.GetBooleanExtra("alreadyConsumed", false))
					path = null;
				Intent.PutExtra("alreadyConsumed", true);

				// Only do a load if told to, otherwise assume we are loading from a
				// pause reload.
				if (path != null)
					everything.ExternalDocument = true;
				else
					everything.ExternalDocument = false;
				everything.MergeDocument = false;
				initializer.RunWorkerAsync(path);
			}
		}
		
		protected override void OnPause()
		{
			// Save app state, in case we get paused.
			ISharedPreferencesEditor editor = GetPreferences(Android.Content.FileCreationMode.Private).Edit();
			editor.PutString("AppState", everything?.GetAppState());
			editor.PutString("UIState", everything?.GetUIState());
			editor.Commit();
			
			base.OnPause();
		}
		
		void ViewInitializeBegin(object sender, DoWorkEventArgs e)
		{
			everything.Constructor(e.Argument as Android.Net.Uri);
		}


		void ViewInitializeDone(object sender, RunWorkerCompletedEventArgs e)
		{
		}

		public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
		{
			if (everything.OnKeyUp(keyCode, e))
				return true;
			// If control gets here then either none of the stuff happened,
			// or the buffer is empty and there is nothing to do (like: DEL to squash an empty buffer).
			return base.OnKeyUp(keyCode, e);
		}
	}
	public class InvokeHelper
	{
		private static SynchronizationContext mainSyncronisationContext;

		public static void Initialize()
		{
			mainSyncronisationContext = SynchronizationContext.Current;
		}

		public static void Invoke(Action action)
		{
			mainSyncronisationContext.Post(_ => action(), null);
		}
	}
}
