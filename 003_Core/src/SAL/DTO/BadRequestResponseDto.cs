using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    /// <summary>
    /// Error body returned on a rejected request.
    /// </summary>
    public class BadRequestResponseDto
    {
        public const string Prefix = "XS_";
        public string Cause { get; set; }
        public string Message { get; set; }
    }
}
