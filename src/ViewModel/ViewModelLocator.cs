using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace Dranetia.VideoXpertStentofonIntegration.StentofonManager.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
	public class ViewModelLocator
	{
		/// <summary>
		/// The static constructor runs before any property below is read, so the locator provider
		/// and registrations are in place before the first view model is resolved.
		/// </summary>
		static ViewModelLocator()
        {
            // Setting Service Locator
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Register ViewModels
            SimpleIoc.Default.Register<StentofonManagerViewModel>();
            // SimpleIoc registers each type once; registering the same type a second time throws.
            SimpleIoc.Default.Register<LinkViewModel>();
            SimpleIoc.Default.Register<IncomingCallsViewModel>();
        }

        /// <summary>
        /// Gets the StentofonManagerVM view model.
        /// </summary>
        /// <value>
        /// This displays the StentofonManagerVM.
        /// </value>
        public static StentofonManagerViewModel StentofonManagerVM
		{
			get
			{
				// SimpleIoc returns the same cached instance on every call, so all bindings to
				// this property share one view model.
				return ServiceLocator.Current.GetInstance<StentofonManagerViewModel>();
			}
		}

        /// <summary>
        /// Gets the LinkVM view model.
        /// </summary>
        /// <value>
        /// This displays the LinkVM.
        /// </value>
        public static LinkViewModel LinkVM
        {
            get
            {
                // Shared instance, as with StentofonManagerVM; state set through one binding is
                // seen by every other.
                return ServiceLocator.Current.GetInstance<LinkViewModel>();
            }
        }

        /// <summary>
        /// Gets the IncomingCallsVM view model.
        /// </summary>
        /// <value>
        /// This displays the IncomingCallsVM.
        /// </value>
        public static IncomingCallsViewModel IncomingCallsVM
        {
            get
            {
                // Shared instance; incoming call state lives as long as the container holds it.
                return ServiceLocator.Current.GetInstance<IncomingCallsViewModel>();
            }
        }

        /// <summary>
		/// Cleans this instance.
		/// </summary>
		public static void Cleanup()
		{
		}
	}
}
