/*
 * Copies a server JudicialDataDto field by field into a new domain JudicialData.
 * FolderDtoToFolderConverter sets IdPratica before calling this map, so it becomes FolderId, and
 * afterwards overwrites Authority and Process.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class JudicialDataDtoToJudicialDataConverter : ITypeConverter<JudicialDataDto, JudicialData>
    {
        public JudicialData Convert(JudicialDataDto source, JudicialData destination, ResolutionContext context)
        {
            return new JudicialData
            {
                ServerId = source.Id,
                FolderId = source.IdPratica,
                AuthorityCity = source.CittaAutorita,
                JudgeName = source.NomeGiudice,
                RoleNumber = source.NumeroRuolo,
                SubProcedure = source.Subprocedimento,
                AuthoritySignature = source.SiglaAutorita,
                SectionNumber = source.UfficioAutorita,
                Authority = source.Autorita,
                Process = source.Procedimento,
            };
        }
    }
}
