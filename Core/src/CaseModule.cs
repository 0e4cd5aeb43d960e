/*
 * Server calls for a single case: details, activities, activity categories, a referent's contact,
 * one appointment, and case updates. Each method starts from the base module's common parameters
 * for an action and adds its own keys. It posts them to the current server URL and maps the
 * returned DTO to a domain object with AutoMapper. Filters and objects being sent travel as JSON
 * strings inside the form parameters.
 */
using AutoMapper;
using Core.SAL;
using Core.SAL.DTO;
using Domain;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Core
{
    public class CaseModule : BaseModule
    {
        /// <summary>
        /// Supplies the module path "cases" to BaseModule.
        /// </summary>
        protected override string ModulePath
        {
            get { return "cases"; }
        }

        public async Task<Folder> GetCaseDetailsAsync(int caseId)
        {
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters("detail");

            parameters.Add(new KeyValuePair<string, string>("caseid", caseId.ToString()));

            var caseDto = await ServiceUtils.PostAsync<FolderDto>(CoreContext.Current.CompleteServerUrl, parameters);
            return Mapper.Map<FolderDto, Folder>(caseDto);
        }

        public async Task<IEnumerable<Appointment>> GetCaseActivitiesAsync(int caseId, CaseActivitiesFilter filter)
        {
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters("activities");

            parameters.Add(new KeyValuePair<string, string>("caseid", caseId.ToString()));
            // The filter object is serialized whole, so its property names become the JSON keys
            // the server reads.
            parameters.Add(new KeyValuePair<string, string>("caseactivitiesfilter", JsonConvert.SerializeObject(filter)));

            var pagedDtoAppointments = await ServiceUtils.PostAsync<PagedListDto<AppointmentDto>>(CoreContext.Current.CompleteServerUrl, parameters);
            // Select is lazy, so each AppointmentDto is mapped only when the caller enumerates the
            // result, and again on every enumeration.
            return pagedDtoAppointments.Values.Select(appDto => Mapper.Map<AppointmentDto, Appointment>(appDto));
        }

        public async Task<List<string>> GetCaseActivitiesCategoriesAsync(int caseId)
        {
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters("availablecategories");

            parameters.Add(new KeyValuePair<string, string>("caseid", caseId.ToString()));

            var pagedDtoAppointments = await ServiceUtils.PostAsync<PagedListDto<string>>(CoreContext.Current.CompleteServerUrl, parameters);
            // Returns the Values list of the single page received, without mapping.
            return pagedDtoAppointments.Values;
        }

        public async Task<Contact> GetReferencedContactAsync(CaseReferent referent)
        {
            // No action is given to the common builder; an explicit action key naming a users
            // route is added below instead.
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters(action : null);
            parameters.Add(new KeyValuePair<string, string>("action", "users/detail"));
            parameters.Add(new KeyValuePair<string, string>("contactid", referent.ContactServerId.ToString()));

            var contactDto = await ServiceUtils.PostAsync<ContactDto>(CoreContext.Current.CompleteServerUrl, parameters);
            return Mapper.Map<ContactDto, Domain.Contact>(contactDto);
        }

        public async Task<Domain.Appointment> GetAppointmentAsync(int appointmentServerId)
        {
            // Same pattern as GetReferencedContactAsync, with an appointments route keyed by the
            // appointment's server id.
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters(action : null);
            parameters.Add(new KeyValuePair<string, string>("action", "appointments/detail"));
            parameters.Add(new KeyValuePair<string, string>("appointmentid", appointmentServerId.ToString()));

            var appDto = await ServiceUtils.PostAsync<AppointmentDto>(CoreContext.Current.CompleteServerUrl, parameters);
            return Mapper.Map<AppointmentDto, Domain.Appointment>(appDto);
        }

        public async Task<Folder> UpdateAsync(Folder @case)
        {
            List<KeyValuePair<string, string>> parameters = BuildCommonParameters("update");

            // The folder is mapped to FolderDto before serializing, so the server receives DTO
            // field names rather than domain ones.
            var caseDto = Mapper.Map<Folder, FolderDto>(@case);
            parameters.Add(new KeyValuePair<string, string>("casetoupdate", JsonConvert.SerializeObject(caseDto)));

            var updatedCaseDto = await ServiceUtils.PostAsync<FolderDto>(CoreContext.Current.CompleteServerUrl, parameters);
            // Returns the server's copy mapped back to a Folder, not the object passed in.
            return Mapper.Map<FolderDto, Folder>(updatedCaseDto);
        }
    }
}
