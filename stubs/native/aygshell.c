/* Stand-in for Windows Mobile's aygshell.dll: the device-management configuration (uninstalling an
   application by provisioning XML) is the phone's, so every request fails and returns no XML. */
#include <stdint.h>
#include <stddef.h>

#define CONFIG_E_GENERIC_ERROR 0x80004005u

uint32_t DMProcessConfigXML(const uint16_t *xmlIn, uint32_t flags, uint16_t **xmlOut)
{
	*xmlOut = NULL;
	return CONFIG_E_GENERIC_ERROR;
}
