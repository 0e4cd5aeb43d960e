/*
 * Registers a dedicated ITypeConverter in AutoMapper's static configuration for each DTO and
 * domain type pair the server layer exchanges. The converters themselves call the static
 * Mapper.Map for nested items, so Configure must run before any mapping or converter is used.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal static class MapperConfigurator
    {
        public static void Configure()
        {
            // Every map has to be registered inside this single lambda, because the static
            // configuration is built from it in one call.
            Mapper.Initialize(config =>
            {
                // Every map has its own converter, so no member is matched by name. Matching would
                // walk into string members, and this AutoMapper cannot scan the LINQ methods that
                // newer runtimes give strings.
                config.ShouldMapProperty = property => false;
                config.ShouldMapField = field => false;
                // Server-to-domain maps, eleven pairs in all. Resource, JudicialData and
                // SystemTableEntity have no reverse map below, so they can only be read from the
                // server.
                config.CreateMap<ContactDto, Contact>().ConvertUsing<ContactDtoToContactConverter>();
                config.CreateMap<AppointmentDto, Appointment>().ConvertUsing<AppointmentDtoToAppointmentConverter>();
                config.CreateMap<AddressDto, Address>().ConvertUsing<AddressDtoToAddressConverter>();
                config.CreateMap<ResourceDto, Resource>().ConvertUsing<ResourceDtoToResourceConverter>();
                config.CreateMap<LinkRelationDto, RelatedContact>().ConvertUsing<LinkRelationDtoToRelatedContact>();
                config.CreateMap<FolderDto, Folder>().ConvertUsing<FolderDtoToFolderConverter>();
                config.CreateMap<JudicialDataDto, JudicialData>().ConvertUsing<JudicialDataDtoToJudicialDataConverter>();
                config.CreateMap<SystemTableEntityDto, SystemTableEntity>().ConvertUsing<SystemTableEntityDtoToSystemTableEntityConverter>();
                config.CreateMap<LinkAppointmentDto, ResourceAppointment>().ConvertUsing<LinkAppointmentDtoToResourceAppointmentConverter>();
                config.CreateMap<DocumentDto, Document>().ConvertUsing<DocumentDtoToDocumentConverter>();
                config.CreateMap<AppointmentCostDto, AppointmentCost>().ConvertUsing<AppointmentCostDtoToAppointmentCostConverter>();



                // Domain-to-server maps for the eight types that are sent back to the server.
                config.CreateMap<AppointmentCost, AppointmentCostDto>().ConvertUsing<AppointmentCostToAppointmentCostDtoConverter>();
                config.CreateMap<Contact, ContactDto>().ConvertUsing<ContactToContactDtoConverter>();
                config.CreateMap<Appointment, AppointmentDto>().ConvertUsing<AppointmentToAppointmentDtoConverter>();
                config.CreateMap<Address, AddressDto>().ConvertUsing<AddressToAddressDtoConverter>();
                config.CreateMap<RelatedContact, LinkRelationDto>().ConvertUsing<RelatedContactToLinkRelationDto>();
                config.CreateMap<ResourceAppointment, LinkAppointmentDto>().ConvertUsing<ResourceAppointmentToLinkAppointmentDtoConverter>();
                config.CreateMap<Document, DocumentDto>().ConvertUsing<DocumentToDocumentDtoConverter>();
                config.CreateMap<Folder, FolderDto>().ConvertUsing<FolderToFolderDtoConverter>();
            });
        }
    }
}
