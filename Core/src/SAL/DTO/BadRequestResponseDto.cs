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

        /// <summary>
        /// The code in Cause, with or without the prefix; LoginResultEnum.Error when there is none.
        /// </summary>
        public int Parse()
        {
            var cause = Cause ?? string.Empty;
            if (cause.StartsWith(Prefix, System.StringComparison.Ordinal))
                cause = cause.Substring(Prefix.Length);

            return int.TryParse(cause, out var code) ? code : (int)LoginResultEnum.Error;
        }
    }
}
