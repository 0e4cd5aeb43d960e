/*
 * Builds a domain Folder from a server FolderDto. Scalar fields are copied, the optional judicial
 * data goes through the static AutoMapper map, and the ListaRisorse and ListaSoggetti lists are
 * merged into one Referents list. The judicial data DTO is changed in place before mapping so that
 * the result is linked to this folder.
 */
using System.Collections.Generic;
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class FolderDtoToFolderConverter : ITypeConverter<FolderDto, Folder>
    {
        public Folder Convert(FolderDto source, Folder destination, ResolutionContext context)
        {
            destination = new Folder
                          {
                              ServerId = source.Id,
                              Name = source.Nome,
                              Number = source.Numero,
                              Responsible = source.Responsabile,
                              Protocol = source.Protocollo,
                              Subject = source.Oggetto,
                              Status = source.Stato,
                              StartDate = source.DataInizio,
                              Category = source.Categoria,
                              NoteId = source.IdNote,
                              Note = source.Note,
                              Type = source.TipoMateria,
                              TypeDescription = source.DescrizioneMateria
                          };

            if (source.DatiGiudiziali != null)
            {
                // JudicialDataDtoToJudicialDataConverter copies IdPratica into FolderId, so
                // setting it here ties the mapped JudicialData to this folder's server Id.
                source.DatiGiudiziali.IdPratica = source.Id;
                destination.JudicialData = AutoMapper.Mapper.Map<JudicialDataDto, JudicialData>(source.DatiGiudiziali);

                if (destination?.JudicialData != null)
                {
                    // Replaces the Process and Authority values, which the judicial converter
                    // copied from Procedimento and Autorita, with the folder's descriptive texts.
                    destination.JudicialData.Process = source.DescrizioneProcedimento;
                    destination.JudicialData.Authority = source.DescrizioneAutorita;
                }

            }

            if (source.ListaRisorse != null)
            {
                // ListaRisorse entries are added first as InternalResource referents, then
                // ListaSoggetti entries. Each block creates the list only if it is still null, so
                // either server list may be absent.
                destination.Referents = destination.Referents ?? new List<CaseReferent>();
                foreach (var linkRelationDto in source.ListaRisorse)
                {
                    destination.Referents.Add(new CaseReferent
                    {
                        Id = linkRelationDto.Id,
                        Name = linkRelationDto.DescrizioneLink,
                        Role = CaseReferentRole.InternalResource,
                        Description = linkRelationDto.TipoCollegamento
                    });
                }
            }

            if (source.ListaSoggetti != null)
            {
                destination.Referents = destination.Referents ?? new List<CaseReferent>();
                foreach (var referentDto in source.ListaSoggetti)
                {
                    // These referents carry the contact's server id instead of an Id. Cp equal to
                    // 0 gives CounterPart, and any other value gives Part.
                    destination.Referents.Add(new CaseReferent
                    {
                        ContactServerId =  referentDto.IdAnagrafica,
                        Name = referentDto.NomeSoggetto,
                        Description = ComposeReferentDescription(referentDto),
                        Role = referentDto.Cp == 0 ? CaseReferentRole.CounterPart : CaseReferentRole.Part
                    });
                }
            }

            return destination;
        }


        private string ComposeReferentDescription(ReferentDto referentDto)
        {
            // Example: Tipo "A" and Posizione "B" give "A - B". Only Tipo "A" gives "A  ", which
            // is trimmed to "A", and two blank parts give an empty string. The dash appears only
            // when both parts have text.
            var hasType = !string.IsNullOrWhiteSpace(referentDto.Tipo);
            var hasPosition = !string.IsNullOrWhiteSpace(referentDto.Posizione);
            var separator = hasType && hasPosition ? "-" : string.Empty;

            return $"{referentDto.Tipo} {separator} {referentDto.Posizione}".Trim();
        }
    }
}
