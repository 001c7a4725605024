/*
 * Wraps a product name of up to 16 printable ASCII characters as a command; the constructor
 * enforces both limits, so parsed data that breaks them throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ConfigurationApp.Models.AncData;

public record ProductNameCommand : Command {
    public string ProductName { get; }
    
    public override byte Id => (byte)CommandId.ProductName;
    public override IReadOnlyList<byte> Data => Encoding.ASCII.GetBytes(ProductName);

    public ProductNameCommand(string productName) {
        if (productName.Length > 16)
            throw new ArgumentException("Product name must be 16 characters or fewer.", nameof(productName));
        
        if (!IsAscii(productName))
            throw new ArgumentException("Product name must contain only ASCII characters.", nameof(productName));
        
        ProductName = productName;
    }
    
    internal static ProductNameCommand FromBytes(byte[] data) {
        // Encoding.ASCII decodes bytes above 0x7F as '?', so such input becomes a name containing
        // '?' rather than an error.
        return new ProductNameCommand(Encoding.ASCII.GetString(data));
    }
    
    private static bool IsAscii(string str) {
        return str.All(c => c >= 0x20 && c <= 0x7E);
    }
}
