/* Stand-in for a device maker's XCP seed-and-key library (stubs/XcpSlave): exports the ASAM entry
   point XCP_ComputeKeyFromSeed and computes the key that the stand-in slave (XcpSlave.ExpectedKey)
   accepts, with an algorithm of its own. Built with -DWITH_PASSWORD it also exports the password
   variant, whose key also adds the password's bytes.
   gcc -shared -fPIC -o libxcpseedkey.so seedkey.c */
#define SALT 0x5A

static unsigned int compute(unsigned char privilege, unsigned char seedLength, const unsigned char *seed,
                            const char *password, unsigned char *keyLength, unsigned char *key)
{
    unsigned int i, p = 0;
    if (*keyLength < seedLength)
        return 1;
    for (i = 0; i < seedLength; i++)
    {
        unsigned char extra = 0;
        if (password && password[0])
        {
            extra = (unsigned char)password[p++];
            if (!password[p])
                p = 0;
        }
        key[i] = (unsigned char)((seed[i] ^ SALT) + 7 * i + privilege + extra);
    }
    *keyLength = seedLength;
    return 0;
}

unsigned int XCP_ComputeKeyFromSeed(unsigned char privilege, unsigned char seedLength, const unsigned char *seed,
                                    unsigned char *keyLength, unsigned char *key)
{
    return compute(privilege, seedLength, seed, 0, keyLength, key);
}

#ifdef WITH_PASSWORD
unsigned int XCP_ComputeKeyFromSeedAndPassword(unsigned char privilege, unsigned char seedLength, const unsigned char *seed,
                                               const char *password, unsigned char *keyLength, unsigned char *key)
{
    return compute(privilege, seedLength, seed, password, keyLength, key);
}
#endif
