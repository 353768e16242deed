using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Atlassian.Api.Hash;
using Atlassian.Hash.BCrypt;

// the host's part: compose the hashing service over the salt service for the URL given
using var container = new CompositionContainer(new TypeCatalog(typeof(IterativeBCryptHashingService)));
// Registering the salt service before GetExportedValue lets composition fill the hashing service's
// import; args[0] is the salt URL.
container.ComposeExportedValue<ISaltService>(new AtlassianSaltService(args[0]));
var hashingService = container.GetExportedValue<IHashingService>();

foreach (var email in args[1..])
{
    Console.WriteLine(hashingService.HashEmail(email));
}
