using System;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class DataTransferTests
{
    static string Md5(string text)
    {
        return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }

    [Fact]
    public void Md5SumAddsTheSecretPartForVersion101Only()
    {
        Assert.Equal(Md5("101cSELFi7SECRET_KEY_PART_PLACEHOLDER"), DataTransfer.Md5Sum("cSELFi7"));
        Assert.Equal(Md5("100cSELFi7"), DataTransfer.Md5Sum("cSELFi7", "100"));
    }
}
