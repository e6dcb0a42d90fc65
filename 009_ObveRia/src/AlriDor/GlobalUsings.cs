// Pages outside the AlriDor namespaces name the base pages without a namespace.
global using TPage = AlriDor.TPage;
global using TPageZam = AlriDor.TPageZam;
global using TPrePage = AlriDor.TPrePage;
global using TPopUpPage = AlriDor.Obecne.TPopUpPage;
global using TSestavaPredek = AlriDor.TSestavaPredek;
