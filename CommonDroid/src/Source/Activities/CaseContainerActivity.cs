/*
 * Hosts one case. The launching intent carries the case id, and OnCreate loads that folder from
 * the repository, shows CaseDetailsFragment under a tag, and initialises the CaseService it hands
 * to fragments through their IParent interfaces. Contact, appointment and editor fragments are
 * added on top in flMain and pushed onto the back stack. Their back-arrow callbacks pop one entry,
 * while the details fragment's back arrow finishes the activity. Several callbacks have empty
 * bodies and do nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using CommonDroid.Fragments;
using CommonDroid.Utils;
using Core;
using Core.Repository;
using Domain;

namespace CommonDroid.Source.Activities
{
    [Activity]
    public class CaseContainerActivity : AppCompatActivity, 
        CaseDetailsFragment.IParent, 
        CaseEditorFragment.IParent,
        ContactDetailsFragment.IParent,
        AppointmentDetailsFragment.IParent,
        DocumentsContainerFragment.IParent
    {
        /// <summary>
        /// Intent extra key that NewInstance writes the case id under and OnCreate reads it from.
        /// </summary>
        public const string CaseIdBundleId = "cibi";
        /// <summary>
        /// Fragment tag that lets OnCaseEdit find the details fragment again after the editor is
        /// popped.
        /// </summary>
        private const string DetailsKey = "caseDetails";

        private CaseService _caseService;

        public static void NewInstance(Activity currentActivity, int caseId)
        {
            var intent = new Intent(currentActivity, typeof(CaseContainerActivity));
            intent.PutExtra(CaseIdBundleId, caseId);
            currentActivity.StartActivity(intent);
        }

        protected async override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.CaseContainerActivity);
            
            // If the extra is missing this gives 0, and the lookup then searches for Id == 0.
            var caseId = Intent.GetIntExtra(CaseIdBundleId, 0);
            var caseEntity = await RepoManager.FolderRepo.FindAsync(c => c.Id == caseId, true);
            var transaction = SupportFragmentManager.BeginTransaction();
            // Replace with no back stack makes the details the bottom screen, which only the back
            // arrow's Finish leaves.
            transaction.Replace(Resource.Id.flMain, CaseDetailsFragment.NewInstance(caseEntity, true), DetailsKey);
            transaction.Commit();
            _caseService = Injector.Resolve<CaseService>();
            _caseService.InitializeFromCase(caseEntity);
        }

        #region Parent interface implementation

        void CaseDetailsFragment.IParent.OnBackArrowPress()
        {
            Finish();
        }

        void CaseDetailsFragment.IParent.OnEditCase(Folder @case)
        {
            // The editor is added over the details rather than replacing them, so the details
            // fragment stays alive underneath and PopBackStack removes just the editor.
            SupportFragmentManager.BeginTransaction().AddDefaultAnimation().Add(Resource.Id.flMain, CaseEditorFragment.NewInstance(@case), null).AddToBackStack(null)
                .Commit();
        }

        void CaseEditorFragment.IParent.OnBackArrowPress()
        {
            SupportFragmentManager.PopBackStack();
        }

        /// <summary>
        /// Pops the editor and reloads the case details underneath from the edited case.
        /// </summary>
        async void CaseEditorFragment.IParent.OnCaseEdit(Folder @case)
        {
            // The details fragment was never removed, so the tag lookup still finds it while the
            // editor pop is processed.
            SupportFragmentManager.PopBackStack();
            await ((CaseDetailsFragment)SupportFragmentManager.FindFragmentByTag(DetailsKey)).LoadCase(@case);
        }

        void CaseDetailsFragment.IParent.OnReferentClick(Contact contact)
        {
            // The last flag is contact.Id > 0, so a contact with id 0 or below gets false.
            var fragment = ContactDetailsFragment.NewInstance(contact, true, false, contact.Id > 0);
            SupportFragmentManager.BeginTransaction().AddDefaultAnimation().Add(Resource.Id.flMain, fragment, null).AddToBackStack(null)
                .Commit();
        }

        void CaseDetailsFragment.IParent.OnAppointmentClick(Appointment appointment)
        {
            var fragment = AppointmentDetailsFragment.NewInstance(appointment, true, false, false);
            SupportFragmentManager.BeginTransaction().AddDefaultAnimation().Add(Resource.Id.flMain, fragment, null).AddToBackStack(null)
                .Commit();
        }
        void ContactDetailsFragment.IParent.OnLinkedContactClick(Contact contact)
        {
        }

        void ContactDetailsFragment.IParent.OnEditContact(Contact contact)
        {
        }

        void ContactDetailsFragment.IParent.OnBackArrowPress()
        {
            SupportFragmentManager.PopBackStack();
        }

        void AppointmentDetailsFragment.IParent.OnEditAppointment(Appointment appointment)
        {
        }

        void AppointmentDetailsFragment.IParent.OnBackArrowPress()
        {
            SupportFragmentManager.PopBackStack();
        }

        void AppointmentDetailsFragment.IParent.OnDeleteAppointment(Appointment appointment)
        {
        }

        void AppointmentDetailsFragment.IParent.OnShowDocuments(Appointment appointment)
        {
        }

        void AppointmentDetailsFragment.IParent.OnShowTimeSheets(Appointment appointment)
        {
        }

        void DocumentsContainerFragment.IParent.OnDrawerButtonClicked()
        {
        }

        /// <summary>
        /// Both interfaces return the same instance, so changes made through the editor are seen by
        /// the details fragment.
        /// </summary>
        CaseService CaseDetailsFragment.IParent.CaseService => _caseService;

        CaseService CaseEditorFragment.IParent.Service => _caseService;

        #endregion
    }
}
