using System.Reflection;
using System.Runtime.InteropServices;

//
// Propriedades gerais sobre a Assembly estão dispostas no 
// seguinte conjunto de atributos. Altere estes valores de atributo para modificar
// as informações associadas a uma assembly.

// Verifique os valores do atributo da assembly

[assembly: AssemblyTitle("RunasDeYggdrasil")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("RunasDeYggdrasil")]
[assembly: AssemblyCopyright("Copyright ©  2024-2026 Calmedex")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Esta configuração só faz com que os componentes de uma assembly sejam visíveis
// em COM se o tipo for explicitamente exposto. Para expor um tipo nesta assembly
// para os clientes de COM, defina como true o indicador ComVisible do atributo nesse tipo.

[assembly: ComVisible(false)]

// O GUID a seguir estabelece o ID de typelib se este projeto for exposto para COM

[assembly: Guid("1ac3791f-5b66-4818-af86-dc2ca057d8a4")]

// As informações da versão da assembly consistem nos quatro valores a seguir:
//
//      Versão Principal
//      Versão Secundária
//      Número de Versão da Compilação
//      Número de Versão da Revisão
//
// Você pode especificar todos os valores ou configurar como padrão os números
// de versão da Compilação e da Revisão com o uso do '*'.

[assembly: AssemblyVersion("0.1.1.0")]
[assembly: AssemblyFileVersion("0.1.1.0")]
