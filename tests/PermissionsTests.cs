/*
 * Unit tests of the permission rules that read module settings, the current user and an
 * appointment's costs and resources. A fresh core test context is started in the constructor, once
 * for each test. Module permissions live on AppSettings.Instance and user permissions on the
 * current user, so each test sets what it checks just before asserting.
 */
using System.Collections.Generic;
using Core;
using Domain;
using Xunit;

namespace Tests
{
    public class PermissionsTests
    {
        public PermissionsTests()
        {
            CoreTestContext.Start();
        }

        [Fact]
        public void AnyModulesEnabled_AcceptsTheMasksGivenToOldServers()
        {
            var settings = AppSettings.Instance;
            settings.ContactsModulePermission = settings.AppointmentsModulePermission = settings.DocumentsModulePermission = Permission.Nothing;
            // With every other module at Nothing, the raw mask cast onto the cases module is
            // enough on its own for a module to count as enabled.
            settings.CasesModulePermission = (Permission)6;
            Assert.True(settings.AnyModulesEnabled);

            // Read alone does not count as enabled.
            settings.CasesModulePermission = Permission.Read;
            Assert.False(settings.AnyModulesEnabled);
        }

        [Fact]
        public void CanCreateContacts_NeedsTheModuleAndTheUser()
        {
            // Read on the user's contact flags is not enough to create a contact, while Insert is,
            // with the module setting as the context started it.
            CoreContext.Current.CurrentUser = new Resource { ContactsPermissionFlags = Permission.Read };
            Assert.False(PermissionsHelper.CanCreateContacts());

            CoreContext.Current.CurrentUser.ContactsPermissionFlags = Permission.Insert;
            Assert.True(PermissionsHelper.CanCreateContacts());
        }

        [Fact]
        public void CanDelete_AnAppointment_NeedsEditableCostsAndEveryResource()
        {
            var appointment = new Appointment
            {
                Costs = new List<AppointmentCost> { new AppointmentCost { Editable = true } },
                Resources = new List<Resource> { new Resource { AppointmentsPermissionFlags = Permission.Delete } }
            };
            // One editable cost and one resource allowed to delete make the appointment deletable.
            Assert.True(PermissionsHelper.CanDelete(appointment));

            // A second resource with only Read blocks deletion, because every resource has to
            // allow it.
            appointment.Resources.Add(new Resource { AppointmentsPermissionFlags = Permission.Read });
            Assert.False(PermissionsHelper.CanDelete(appointment));

            appointment.Resources.RemoveAt(1);
            // With the resources back to one, a single cost that cannot be edited also blocks
            // deletion.
            appointment.Costs.Add(new AppointmentCost { Editable = false });
            Assert.False(PermissionsHelper.CanDelete(appointment));
        }

        [Fact]
        public void FilterSelectableResources_KeepsThoseThatMayCreateAndDelete()
        {
            var both = new Resource { ServerId = 1, AppointmentsPermissionFlags = Permission.Insert | Permission.Delete };
            var resources = new List<Resource>
            {
                both,
                new Resource { ServerId = 2, AppointmentsPermissionFlags = Permission.Insert },
                new Resource { ServerId = 3, AppointmentsPermissionFlags = Permission.Delete }
            };

            // Filters the list in place, keeping only resource 1, which has both Insert and
            // Delete; either flag alone is dropped.
            PermissionsHelper.FilterSelectableResources(resources);

            Assert.Equal(new[] { both }, resources);
        }
    }
}
