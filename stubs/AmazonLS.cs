// Stand-in for Amazon's License Service (Amazon.LS), which activates the product: a licence and
// billing service that is not rebuilt here. It refuses every activation; no key, setting or date
// makes it accept.
using System;

namespace Amazon.LS
{
    public class AmazonLSConfig
    {
    }

    public class AmazonLSException : Exception
    {
        public AmazonLSException(string message) : base(message) { }
    }

    public interface AmazonLS
    {
        Model.ActivateDesktopProductResponse ActivateDesktopProduct(Model.ActivateDesktopProduct request);
    }
}

namespace Amazon.LS.Http
{
    public class AmazonLSQuery : AmazonLS
    {
        public AmazonLSQuery(string awsAccessKeyId, string awsSecretAccessKey, AmazonLSConfig config)
        {
        }

        public Model.ActivateDesktopProductResponse ActivateDesktopProduct(Model.ActivateDesktopProduct request)
        {
            throw new AmazonLSException("The activation key is not valid.");
        }
    }
}

namespace Amazon.LS.Model
{
    public class ActivateDesktopProduct
    {
        public string ActivationKey { get; set; }
        public string ProductToken { get; set; }
    }

    public class ActivateDesktopProductResponse
    {
        public ActivateDesktopProductResult ActivateDesktopProductResult { get; set; }
    }

    public class ActivateDesktopProductResult
    {
        public string UserToken { get; set; }
        public string AWSAccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
    }
}
