/*
 * When the button is clicked, shows a busy indicator, waits five seconds, runs the view model's
 * device-activation command, then hides the indicator.
 */
using System;
namespace edge.Page {
   using System.Threading.Tasks;
   using edge.ViewModel;

   using Xamarin.Forms;

   public partial class RegisterDevicePage : ContentPage {
      public RegisterDevicePage()
      {
         InitializeComponent();
      }

      async void Handle_Clicked(object sender, System.EventArgs e)
      {
         // BindingContext must be a RegisterDeviceVM; otherwise vm is null and the call below
         // throws.
         var vm = this.BindingContext as RegisterDeviceVM;

         busy.IsRunning = true;

         await RunAfterDelay(vm.OnActivateDevice.OnExecute);

         busy.IsRunning = false;
      }

      Task<bool> RunAfterDelay(Action<object> job)
      {
         TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
         // Returning false stops the timer after one tick, and completing tcs lets the awaiting
         // click handler resume.
         Device.StartTimer(new TimeSpan(0, 0, 5), () => {
            job(null);
            tcs.SetResult(true);
            return false;
         });

         return tcs.Task;
      }
   }
}
