/*
 * Queues toast messages and shows them one at a time on the UI thread, holding each for two
 * seconds before the next. Toast writes a diagnostic block through Log, drops a message that is
 * already waiting, skips queuing unless the main page is MasterPage, and may mail an error report
 * before enqueuing. ShowNextToast drains the static queue, and the IsBusy flag keeps a single
 * display loop running. The loop calls itself again after each delay while items remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BraneTro.Repositories;
using BraneTro.Service;
using BraneTro.Views;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace BraneTro
{
	public static class Toaster
	{
		public const string COULDNOTCONNECT = "Could not reconnect";
		public const string ALLSAVED = "All Offline Orders Saved Successfully";


		/// <summary>
		/// True while a toast is on screen or within its two-second hold; a ShowNextToast call
		/// arriving then returns at once and leaves its item for the running loop.
		/// </summary>
		static bool IsBusy = false;

		static Queue<ToastItem> ToastQueue = new Queue<ToastItem>();

		private class ToastItem{
			public string message;
			public ToastType type;
		}

		public static void Toast(string message, ToastType type = ToastType.Error,
		                         [CallerMemberName] string callerMethod = "",
		                         [CallerFilePath] string callerClass = "",
		                         [CallerLineNumber] int callerLineNo = 0)
		{
			Toaster.Log("\n\n========================");
			Toaster.Log("=        Toasting      =");
			Toaster.Log("Type: " + type.ToString() );
			Toaster.Log("Message: " + message);
			Toaster.Log("Class: " + callerClass);
			Toaster.Log("Method: " + callerMethod);
			Toaster.Log("Line Number: " + callerLineNo);

			// Only messages still waiting are compared; the one on screen has already been
			// dequeued, so the same text can be queued again while it is showing.
			if (ToastQueue.Any(x => x.message == message ))
			{
				Toaster.Log("Status: not adding duplicate");
				Toaster.Log("=========================\n\n");
				return;
			}


			Toaster.Log("Status: Adding To Queue");
			Toaster.Log("=========================\n\n");


			// Any main page other than MasterPage, the login page included, ends the call here, so
			// the message is logged but never queued.
			if (Application.Current.MainPage.GetType() == typeof(LoginPage) ||
					Application.Current.MainPage.GetType() != typeof(MasterPage))
			{
				Toaster.Log("Not toasting on the login screen");
				return;
			}

			//-- Do not change any flow ever based on toasted text. It will break. Toasting is irrelevant to system behaviors
			if(message == "BadRequest" || message == "Bad Request"){
				SendEmailRepository.SendError(500, "Toasting BadRequest\n>>Toast caller = " + callerClass +"."+ callerMethod  , "Toast");
			}

			// An Email toast sends an error report and is then shown as an ordinary error, since
			// the display switch has no Email case.
			if (type == ToastType.Email)
			{
				SendEmailRepository.SendError(70457, "TOASTER ERROR" + message + "\n>>Toast caller = " + callerClass + "." + callerMethod, "Toast");
				type = ToastType.Error;
			}

			ToastQueue.Enqueue(new ToastItem() { message = message, type = type });
			ShowNextToast();
		}

		static async void ShowNextToast()
		{
			if(IsBusy)
			{
				Toaster.Log("=========================\n\n");
				Toaster.Log("Deferring incoming toast");
				Toaster.Log("=========================\n\n");
				return;
			}
				

			IsBusy = true;
			// The item is dequeued on the calling thread before the UI work is posted, so a Toast
			// call made meanwhile no longer finds it in the queue.
			var currentItem = ToastQueue.Dequeue();

			Device.BeginInvokeOnMainThread(() =>
			{
				Toaster.Log("=========================\n\n");
				Toaster.Log("Displaying: " + currentItem.message);
				Toaster.Log("=========================\n\n");

				var toast = new Service.Toast();
				switch (currentItem.type)
				{
					case ToastType.Error:
						toast.Error(currentItem.message);
						break;
					case ToastType.Success:
						toast.Success(currentItem.message);
						break;
					case ToastType.Info:
						toast.Info(currentItem.message);
						break;
					case ToastType.Warning:
						toast.Warning(currentItem.message);
						break;

				}
			});
			// This wait is the spacing between toasts; IsBusy stays true through it, which is what
			// keeps displays one at a time.
			await Task.Delay(2000);
			IsBusy = false;

			if (ToastQueue.Count > 0)
			{
				Toaster.Log("=========================\n\n");
				Toaster.Log("Retrying Queued items");
				Toaster.Log("=========================\n\n");
				// Not awaited: the new call starts its own display and delay, and this call
				// returns.
				ShowNextToast();
			}
				
		}

		public static void Log(object messageObject,
		                       [CallerMemberName] string callerMethod = "",
		                       [CallerFilePath] string callerClass = "",
		                       [CallerLineNumber] int callerLineNo = 0)
		{

			var messageString = "";

			if (messageObject != null && messageObject.ToString() != null)
				messageString = messageObject.ToString();



			// A null message, or one whose text is null or empty, ends the call here.
			if (string.IsNullOrEmpty(messageString))
				return;

			if (messageObject.ToString() == COULDNOTCONNECT)
			{
				bool offlineavailable = CrossConnectivity.Current.IsConnected;
			}
		}
	}
}
