using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace Brarebex.EvdaDor.UI.ViewModels
{
	/// <summary>
	/// Base of the view models: property change notification, sub view models, the busy state of asynchronous
	/// operations and saving from a dialog.
	/// </summary>
	public abstract class MailGatewayViewModelBase : INotifyPropertyChanged
	{
		private readonly List<MailGatewayViewModelBase> _SubViewModels = new List<MailGatewayViewModelBase>();
		private bool _IsBusy;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raised when the dialog showing this view model is to close after its data was saved.</summary>
		public event EventHandler CloseDialogRequested;

		public bool IsBusy
		{
			get => _IsBusy;
			private set => SetPropertyValue(() => IsBusy, value, ref _IsBusy);
		}

		protected IEnumerable<MailGatewayViewModelBase> SubViewModels => _SubViewModels;

		protected void SetPropertyValue<T>(Expression<Func<T>> property, T value, ref T field)
		{
			if (Equals(field, value))
			{
				return;
			}

			field = value;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
		}

		protected T RegisterSubViewModel<T>(T viewModel) where T : MailGatewayViewModelBase
		{
			_SubViewModels.Add(viewModel);
			return viewModel;
		}

		protected void StartAsyncOperation() => IsBusy = true;

		protected void StopSuccessfulAsyncOperation() => IsBusy = false;

		protected virtual bool Validate() => true;

		protected virtual void SaveData()
		{
		}

		/// <summary>Saves the data and closes the dialog when the view model is valid.</summary>
		public void SaveDataAndCloseDialog()
		{
			if (Validate())
			{
				SaveData();
				CloseDialogRequested?.Invoke(this, EventArgs.Empty);
			}
		}

		public static void ShowErrorWindow(string header, string message, bool isError)
		{
			MessageBox.Show(message, header, MessageBoxButton.OK, isError ? MessageBoxImage.Error : MessageBoxImage.Information);
		}
	}
}
