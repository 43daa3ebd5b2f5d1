/*
 * Shows toast notifications through the platform IToastNotificator, fetched from the Xamarin.Forms
 * DependencyService when the object is constructed. Each public overload fixes the toast type and
 * a matching title. The one-argument forms pass a null duration, so Notify falls back to its
 * default.
 */
using System;
using BraneTro.Service.Interface;
using Toasts.Forms.Plugin.Abstractions;
using Xamarin.Forms;

namespace BraneTro.Service
{
    public class Toast : IToast
    {
        private readonly IToastNotificator _notificator;

        public Toast()
        {
            // Resolved once per instance, so every toast from this object goes to the same
            // notificator.
            _notificator = DependencyService.Get<IToastNotificator>();
        }

        public void Success(string message, TimeSpan? duration)
        {
            Notify(ToastNotificationType.Success, "Success", message, duration);
        }

        public void Success(string message)
        {
            Success(message, null);
        }

        public void Error(string message, TimeSpan? duration)
        {
            Notify(ToastNotificationType.Error, "Error", message, duration);
        }

        public void Error(string message)
        {
            Error(message, null);
        }

        public void Info(string message, TimeSpan? duration)
        {
            Notify(ToastNotificationType.Info, "Info", message, duration);
        }

        public void Info(string message)
        {
            Info(message, null);
        }

        public void Warning(string message, TimeSpan? duration)
        {
            Notify(ToastNotificationType.Warning, "Warning", message, duration);
        }

        public void Warning(string message)
        {
            Warning(message, null);
        }

        protected void Notify(ToastNotificationType type, string title, string message, TimeSpan? duration)
        {
            // A null duration becomes four seconds; an explicit value, even zero, is passed
            // through unchanged.
            TimeSpan execTime = duration ?? TimeSpan.FromSeconds(4);
            _notificator.Notify(type, title, message, execTime, null, true);
        }
    }
}
